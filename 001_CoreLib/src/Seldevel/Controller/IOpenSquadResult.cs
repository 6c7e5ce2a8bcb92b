/*
 * Carries one OpenSquadResultStatus value as its Status.
 */
using Remoting;

namespace Seldevel.Controller;

[Contract(1)]
public interface IOpenSquadResult
{
    [Member(1)]
    OpenSquadResultStatus Status { get; set; }
}
