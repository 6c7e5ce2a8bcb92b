/*
 * Carries one Started flag; CoreLib.TreeNodeTable delegates receive it.
 */
using Remoting;

namespace Seldevel.Controller;

[Contract(1)]
public interface IAggregationProcessState
{
    [Member(1)]
    bool Started { get; set; }
}
