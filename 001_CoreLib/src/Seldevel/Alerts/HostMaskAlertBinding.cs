/*
 * Binds an IP mask to an alert under its own binding ID.
 */
using Utils;

namespace Seldevel.Alerts
{
	public class HostMaskAlertBinding
	{
		public int ID { get; set; }
		public int AlertID { get; set; }
		public EmulatorConverterSymbolDictionary IPMask { get; set; }
	} // end
} // end
