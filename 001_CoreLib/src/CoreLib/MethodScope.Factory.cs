using System;
using System.Threading.Tasks;
using Seldevel.Controller;

namespace CoreLib
{
	public partial class MethodScope
	{
		/// <summary>
		/// A scanner engine over the given ping, neighbour-table and name-lookup classes.
		/// </summary>
		public static MethodScope FindXmlFile<TPinger, TNeighbours, TNames>()
			where TPinger : ServerFactory, new()
			where TNeighbours : DockingPaneSettings, new()
			where TNames : ControlList, new()
		{
			return new MethodScope(() => new TPinger(), () => new TNeighbours(), () => new TNames());
		}

		/// <summary>
		/// Renews the discovery request on the agent for the running session.
		/// </summary>
		private Task<bool> FindXmlFile(IPingServer server, long sentinelID, string sessionId)
		{
			return server.StartLndOnSentinel(sentinelID, sessionId, nameAvailable.PublishGroup, rootNode.PublishGroup, colorInstance.PublishGroup, nextAddress.PublishGroup);
		}
	}
}
