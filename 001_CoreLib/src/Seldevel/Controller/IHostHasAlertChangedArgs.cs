/*
 * Carries a host ID and a flag saying whether that host has an alert.
 */
using Remoting;

namespace Seldevel.Controller;

[Contract(1)]
public interface IHostHasAlertChangedArgs
{
    [Member(1)]
    int HostID { get; set; }

    [Member(2)]
    bool HasAlert { get; set; }
}
