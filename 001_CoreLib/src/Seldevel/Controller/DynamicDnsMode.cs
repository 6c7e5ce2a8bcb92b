/*
 * Two modes, Off as 0 and Auto as 1, taken by ICollector.SetDynamicDnsMode.
 */
using Remoting;

namespace Seldevel.Controller;

[Contract(1)]
public enum DynamicDnsMode
{
    Off = 0,
    Auto = 1
}
