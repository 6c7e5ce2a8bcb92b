/*
 * Carries a sentinel client connection change as a bare integer State.
 */
using Remoting;
using Seldevel.Common;

namespace Seldevel.Controller
{
	[Contract(1)]
	public interface ISentinelClientConnectionChangedArgs
	{
		[Member(1)]
		int State { get; set; }
	}
}
