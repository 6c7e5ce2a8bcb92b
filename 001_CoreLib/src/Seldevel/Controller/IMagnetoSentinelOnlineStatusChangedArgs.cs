/*
 * Carries a sentinel's unique ID together with its IsOnline flag.
 */
using Remoting;

namespace Seldevel.Controller;

[Contract(1)]
public interface IMagnetoSentinelOnlineStatusChangedArgs
{
    [Member(1)]
    string SentinelUniqueID { get; set; }

    [Member(2)]
    bool IsOnline { get; set; }
}
