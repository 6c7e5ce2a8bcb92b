using System;
using System.Collections.Concurrent;

namespace CoreLib
{
	public class ServerQueue : EventArgs
	{
		private int _sessionDbId;
		
		public ServerQueue() { }
		
		public int SessionDbID { get => _sessionDbId; set => _sessionDbId = value; }
	}
	
	//	NOTE:
	//		This not great-smelling fix solves a synchronization error when we
	//		are trying to reference a group that DOES NOT exist yet.
	class TreeNodeEventArgs
	{
		readonly ConcurrentDictionary<String, object> _publishNodes = new ConcurrentDictionary<string, object>();
		
		[System.Runtime.CompilerServices.IndexerName("PublishGroup")]
		public object this[string _groupName]
		{
			// GetOrAdd returns one shared object per group name, so concurrent callers always lock
			// on the same instance. A null group name throws ArgumentNullException.
			get => _publishNodes.GetOrAdd(_groupName, _ => new object());
		}
	}
}
