/*
 * Carries a collection ID and an array of host IDs for a route.
 */
using Remoting;

namespace Seldevel.Model
{
	[Contract(1)]
	public interface IRouteChangeEventArgs
	{
		[Member(2)]
		string CollectionID { get; set; }

	    [Member(1)]
		int[] HostIDs { get; set; }
	}
} 
