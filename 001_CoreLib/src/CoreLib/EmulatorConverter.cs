/*
 * Holds two caller-supplied callbacks, one taking packet information and one taking an exception,
 * exposed as plain read-write properties with no other behavior.
 */
using System;
using Seldevel.PacketGenerator;

namespace CoreLib
{
	public class EmulatorConverter
	{
		private Action<PacketInformation> packetResponseCallback;
		private Action<Exception> engineContextExceptionCallback;

		public EmulatorConverter ()
		{
		}

		public Action<PacketInformation> PacketResponseCallback {
			get { return packetResponseCallback; }
			set { packetResponseCallback = value; }
		}

		public Action<Exception> EngineContextExceptionCallback {
			get { return engineContextExceptionCallback; }
			set { engineContextExceptionCallback = value; }
		}
	}
}
