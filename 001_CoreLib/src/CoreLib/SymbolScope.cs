/*
 * Holds one replying host: its name, its IP address and the TTL byte from its reply. The
 * parameterless constructor leaves these null or zero.
 */
namespace CoreLib
{
	public class SymbolScope
	{
		private string hostName;
		private System.Net.IPAddress address;
		private byte replyTtl;

		public string HostName
		{
			get => hostName;
			set => hostName = value;
		}
		public System.Net.IPAddress Address
		{
			get => address;
			set => address = value;
		}
		public byte ReplyTTL
		{
			get => replyTtl;
			set => replyTtl = value;
		}

		public SymbolScope()
		{
		}

		public SymbolScope(string hostName, System.Net.IPAddress address, byte replyTtl)
		{
			HostName = hostName;
			Address = address;
			ReplyTTL = replyTtl;
		}
	}
}
