/*
 * Carries a sentinel connection change as a single Connected flag.
 */
using Remoting;

namespace Seldevel.Controller
{
	[Contract(1)]
	public interface ISentinelConnectionChangedArgs
	{
		[Member(1)]
		bool Connected { get; set; }
	}
}
