using Remoting;

namespace Seldevel.Controller;

/// <summary>
/// Per-host event subscription. ContractID holds the collector's ID.
/// </summary>
[Contract(1)]
public interface IHostEvents
{
    /// <summary>
    /// The ID of the ICollector for which to subscribe to events
    /// </summary>
    [Member(1)]
    string ContractID { get; set; }

    /// <summary>
    /// ID of the host to watch.
    /// </summary>
    [Member(2)]
    int HostID { get; set; }

    /// <summary>
    /// Raised for each hop traced to this host.
    /// </summary>
    event CoreLib.AspectConverter TraceHop;

    event CoreLib.DiskFactory HostNameChanged;
}
