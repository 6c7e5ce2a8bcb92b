/*
 * Carries one Connected flag describing the connection change.
 */
using Remoting;

namespace Seldevel.Controller;

[Contract(1)]
public interface IMagnetoConnectionChangedArgs
{
    [Member(1)]
    bool Connected { get; set; }
}
