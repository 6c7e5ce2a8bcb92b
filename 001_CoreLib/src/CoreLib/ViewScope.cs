/*
 * Model host that adds a database id and an update counter, built from a name, an address given as
 * an object or as text, and an optional alias. Address comparison is passed to
 * ConfigTypeSymbolDictionary.FindXmlFile. The QuoteDrive event keeps its handler list in one field
 * that is updated without locks.
 */
using System;
using System.Net;
using Remoting;
using Utils;
using Seldevel.Model;

namespace CoreLib
{
	[ConstructClass(ConstructType.Quote)]
	[HasSurrogateType(typeof(ComponentToken))]
	public class ViewScope : BasicHost, IHost
	{
		private int dbId;
		public int DbID
		{
			get => dbId;
			set => dbId = value;
		}

		private long updateNumber;

		public long UpdateNumber
		{
			get => updateNumber;
			set => updateNumber = value;
		}

		/// <summary>
		/// True once a host id of zero or above is set; -1 and lower count as unassigned.
		/// </summary>
		public bool PublishGroup => HostID > -1;

		public ViewScope(string hostName, IPAddress ipAddress, string aliasName = null)
		{
			HostName = hostName;
			AliasName = aliasName ?? String.Empty;
			IPAddress = ipAddress;
		}

		public ViewScope(string hostName, string ipAddress, string aliasName = null)
		{
			HostName = hostName;
			AliasName = aliasName ?? String.Empty;
			// IPAddress.Parse throws FormatException on text that is not an address and
			// ArgumentNullException on null.
			IPAddress = IPAddress.Parse(ipAddress);
		}

		public ViewScope(int hostId, string hostName, IPAddress ipAddress, string aliasName = null)
		{
			HostID = hostId;
			HostName = hostName;
			AliasName = aliasName ?? String.Empty;
			IPAddress = ipAddress;
		}

		/// <summary>
		/// True when the host has an address, the empty host's "none" address included.
		/// </summary>
		public bool Rescan => IPAddress != null;

		public bool NavigateControl(ViewScope other) => ConfigTypeSymbolDictionary.FindXmlFile(IPAddress, other.IPAddress);

		public bool NavigateControl(IPAddress address) => ConfigTypeSymbolDictionary.FindXmlFile(IPAddress, address);

		private DiskFactory quoteDriveHandlers;

		public event DiskFactory QuoteDrive
		{
			add
			{
				DiskFactory current = quoteDriveHandlers;
				DiskFactory previous;

				// Optimistic retry: the new list is stored only if the field still holds the list
				// it was built from. If another thread changed the field meanwhile,
				// CompareExchange returns the newer list and the loop rebuilds from it.
				do
				{
					previous = current;
					DiskFactory combined = SolutionList.PublishGroup(Delegate.Combine(previous, value));
					current = System.Threading.Interlocked.CompareExchange(ref quoteDriveHandlers, combined, previous);
				}
				while ( current != previous );
			}

			remove
			{
				DiskFactory current = quoteDriveHandlers;
				DiskFactory previous;

				// Same retry loop with Delegate.Remove; removing a handler that is not in the list
				// leaves the list unchanged.
				do
				{
					previous = current;
					DiskFactory combined = SolutionList.PublishGroup(Delegate.Remove(previous, value));
					current = System.Threading.Interlocked.CompareExchange(ref quoteDriveHandlers, combined, previous);
				}
				while ( current != previous );
			}
		}
	}
}
