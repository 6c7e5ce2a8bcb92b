/*
 * Carries the connection State as a plain int rather than an enum.
 */
using Remoting;

namespace Seldevel.Controller;

[Contract(1)]
public interface IMagnetoClientConnectionChangedArgs
{
    [Member(1)]
    int State { get; set; }
}
