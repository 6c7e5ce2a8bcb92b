/*
 * Carries a collector ID together with its FinalHopOnly flag.
 */
using Remoting;

namespace Seldevel.Controller;

[Contract(1)]
public interface IFinalHopOnlyChangedArgs
{
    [Member(1)]
    string CollectorID { get; set; }

    [Member(2)]
    bool FinalHopOnly { get; set; }
}
