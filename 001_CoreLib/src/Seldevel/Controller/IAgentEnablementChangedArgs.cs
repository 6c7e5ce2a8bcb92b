/*
 * Carries one Enabled flag; CoreLib.TreeNodeType delegates receive it.
 */
using Remoting;

namespace Seldevel.Controller;

[Contract(1)]
public interface IAgentEnablementChangedArgs
{
    [Member(1)]
    bool Enabled { get; set; }
}
