/*
 * Carries one SelfConfiguredMagneto flag; CoreLib.ViewList delegates receive it.
 */
using Remoting;

namespace Seldevel.Controller;

[Contract(1)]
public interface IMaghubProtocolConfiguredArgs
{
    [Member(1)]
    bool SelfConfiguredMagneto { get; set; }
}
