using Remoting;

namespace Seldevel.Controller;

/// <summary>
/// Represents the types of hosts a collector may have.
/// </summary>
[Contract(1)]
public enum CollectorMode : byte
{
    /// <summary>
    /// Byte-backed with implicit numbering, so Local is 0 and the default. Reordering the names
    /// changes the stored numbers.
    /// </summary>
    Local,
    Magneto,
    Sentinel
}
