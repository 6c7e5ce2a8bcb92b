using Remoting;

namespace Seldevel.Controller;

/// <summary>
/// Identifies a collector and the session that owns it.
/// </summary>
[Contract(1)]
public interface ICollectorSessionData
{
    /// <summary>
    /// The ID of the Collector these settings correspond to
    /// </summary>
    [Member(1)]
    string CollectorID { get; set; }

    /// <summary>
    /// The ID of the session that owns the Collector
    /// </summary>
    [Member(2)]
    string SessionID { get; set; }
}
