/*
 * Plain settable record that implements the model's IHostNameResolutionArgs. It carries a
 * collector id plus one host's id, alias and name.
 */
using Remoting;

namespace CoreLib
{
	[ConstructClass(ConstructType.Dictionary)]
	public class MenuItemOptions : Seldevel.Model.IHostNameResolutionArgs
	{
		private string collectorId;
		private int hostId;
		private string aliasName;
		private string hostName;
		public string CollectorID
		{
			get => collectorId;
			set => collectorId = value;
		}
		public int HostID
		{
			get => hostId;
			set => hostId = value;
		}
		public string AliasName
		{
			get => aliasName;
			set => aliasName = value;
		}
		public string HostName
		{
			get => hostName;
			set => hostName = value;
		}

		/// <summary>
		/// Copies only the id, alias and name from the host, and CollectorID stays null until set.
		/// A null host throws NullReferenceException.
		/// </summary>
		public MenuItemOptions(Seldevel.Model.IHost host)
		{
			HostID = host.HostID;
			AliasName = host.AliasName;
			HostName = host.HostName;
		}

		public MenuItemOptions()
		{
		}
	}
}
