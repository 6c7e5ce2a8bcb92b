/*
 * Base host reference that holds an ID, host name, alias and IP address and chooses which of them
 * to display. Name and alias never hold null, because their setters store null as an empty string.
 * HostID defaults to -1, so a new host counts as empty until an ID above zero is set; an ID of 0
 * marks a special empty host.
 */
using System.Net;
using System.Xml.Serialization;
using Seldevel.Model;

namespace Seldevel.Model
{
    /// <summary>
    /// Simple class for holding information about host as references
    /// </summary>
    public abstract class BasicHost : IHost
    {
        public const string UnknownHostName = " -------------- ";

        public int HostID { get; set; } = -1;

		private string _hostName = string.Empty;
		private string _aliasName = string.Empty;

		public BasicHost()
		{
		}

		public string HostName
		{
			get { return _hostName; }
			set { _hostName = value ?? string.Empty; }
		}

		public string AliasName
		{
			get { return _aliasName; }
			set { _aliasName = value ?? string.Empty; }
		}

		public IPAddress IPAddress
		{
			get;
			set;
		}

		public string PreferredName
		{
			get
			{
				// Preference order is a non-blank alias, then the host name, then the IP address.
				// The address is used only when the name is blank or equals a fixed text, and the
				// address is set and is not IPAddress.None. Otherwise the name is returned, even
				// if blank.
				if (string.IsNullOrWhiteSpace(this.AliasName))
				{
					if (string.IsNullOrWhiteSpace(this.HostName) || this.HostName == CoreLib.ViewTree.PublishGroup(3637))
					{
						if (this.IPAddress != null && this.IPAddress.Equals(System.Net.IPAddress.None) == false)
						{
							return this.IPAddress.ToString();
						}
					}

					return this.HostName;
				}

				return this.AliasName;
			}
		}

		public string FullDisplayName
		{
			get
			{
				if (!string.IsNullOrEmpty(this.AliasName))
				{
					return CoreLib.XmlFileAttribute.PublishGroup(this.AliasName, CoreLib.ViewTree.PublishGroup(3673), this.IPAddress.ToString(), CoreLib.ViewTree.PublishGroup(3678));
				}
				else if (!string.IsNullOrEmpty(this.HostName) && this.HostName != CoreLib.ViewTree.PublishGroup(3637))
				{
					return CoreLib.XmlFileAttribute.PublishGroup(this.HostName, CoreLib.ViewTree.PublishGroup(3673), this.IPAddress.ToString(), CoreLib.ViewTree.PublishGroup(3678));
				}
				else
				{
					return this.IPAddress.ToString();
				}
			}
		}

		public override string ToString()
		{
			return this.PreferredName;
		}

		public string ToText()
		{
			return string.Format(CoreLib.ViewTree.PublishGroup(68138), this.HostID.ToString(), this.ToString());
		}

		public bool IsSpecialEmptyHost
		{
			get { return this.HostID == 0; }
		}

		public bool IsEmpty()
		{
			return this.HostID <= 0;
		}
	}
}
