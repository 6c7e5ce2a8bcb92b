namespace Seldevel.Controller;

/// <summary>
/// Defines the valid types of advanced data that you can request
/// </summary>
public enum AdvancedCargo
{
    /// <summary>
    /// Default is 0. Values are explicit.
    /// </summary>
    Default = 0,
    String = 1,
    File = 2
}
