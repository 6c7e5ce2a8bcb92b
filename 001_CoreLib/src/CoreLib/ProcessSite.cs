using Seldevel.Model;


namespace CoreLib
{
    /// <summary>
    /// A delegate used to notify subscribers of a processing configuration being changed by the user.
    /// </summary>
    /// <param name="args">Represents the new application settings as set by the user in the processing configuration editor.</param>
    public delegate void ProcessSite(ISettingsChangedEventArgs args);
}
