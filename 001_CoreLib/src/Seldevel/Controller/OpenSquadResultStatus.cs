/*
 * Outcomes of opening a squad: success, no such squad, or already open.
 */
namespace Seldevel.Controller
{
	public enum OpenSquadResultStatus
	{
		Success,
		SquadNotFound,
		AlreadyOpen
	}
}
