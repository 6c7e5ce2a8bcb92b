/*
 * Event data for one traced hop. It holds the trace number, the replying host as a SymbolScope,
 * the hop number, the latency and whether the trace finished. Every field is freely settable.
 */
using System;

namespace CoreLib
{
	public class GroupQueue : EventArgs
	{
		private int traceNum;
		private SymbolScope hostInfo;
		private byte hopNum;
		private float latency;
		private bool traceComplete;
		public int TraceNum
		{
			get => traceNum;
			set => traceNum = value;
		}
		public SymbolScope HostInfo
		{
			get => hostInfo;
			set => hostInfo = value;
		}
		public byte HopNum
		{
			get => hopNum;
			set => hopNum = value;
		}
		public float Latency
		{
			get => latency;
			set => latency = value;
		}
		public bool TraceComplete
		{
			get => traceComplete;
			set => traceComplete = value;
		}

		public GroupQueue()
		{
		}
	}
}
