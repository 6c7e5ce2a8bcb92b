/*
 * Keeps what is known about one device at a fixed IP address and raises a change event whenever a
 * property actually takes a new value. Each array or address property also rebuilds a cached
 * display string in its setter, so the string and the source value stay in step. GetColumnValue,
 * ToString and GetRowValues read those cached strings to give a comparable value per column, a
 * single formatted line, or a list of cell texts.
 */
using System;
using System.Net;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reactive.Linq;
using Seldevel.NetworkDiscovery;

namespace CoreLib {
    public class DeviceInfo {
        private readonly IPAddress ip;
        private readonly string ipString;
        private PhysicalAddress macAddress;
        private string[] discoveryProtocols;
        private string[] descriptions;
        private string macAddressString = string.Empty;
        private string macVendor = string.Empty;
        /// <summary>
        /// NaN means no latency has been recorded yet; GetRowValues turns it into an empty cell.
        /// </summary>
        private float pingLatency = float.NaN;
        private string discoveryProtocolsString = string.Empty;
        private string descriptionsString = string.Empty;
        private string hostname = string.Empty;

        /// <summary>
        /// The IP is readonly, so its text form is computed once here; a null ip throws at
        /// ToString.
        /// </summary>
        public DeviceInfo(IPAddress ip) {this.ip = ip;this.ipString = this.ip.ToString ();}

        public IPAddress IP { get { return this.ip; } }
        public string IPString { get { return this.ipString; } }

        public event Action MacAddressChanged;

        public string MacAddressString { get { return this.macAddressString; } private set { macAddressString = value; } }
        public PhysicalAddress MacAddress {
            get { return this.macAddress; }
            // A null value is ignored: nothing is stored and no event fires. Otherwise, when the
            // address differs, each byte is formatted with a looked-up format and the pieces are
            // joined with a looked-up separator, so a 6-byte address yields six pieces and five
            // separators, before MacAddressChanged fires.
            set { if (this.macAddress == null || !this.macAddress.Equals(value)) { if (value != null) { macAddress = value; this.MacAddressString = string.Join(ViewTree.PublishGroup (3613), this.macAddress.GetAddressBytes ().Select( (byte b) => b.ToString(ViewTree.PublishGroup(147508))  )); this.MacAddressChanged?.Invoke(); } } }
        }

        public event Action MacVendorChanged;
        public string MacVendor {
            get { return this.macVendor; }
            // The value is stored and the event raised only when EditorStack.PublishGroup returns
            // true for the old and new strings.
            set { if (EditorStack.PublishGroup (this.macVendor, value)) { this.macVendor = value; this.MacVendorChanged?.Invoke (); } }
        }

        public event Action PingLatencyChanged;
        public float PingLatency {
            get { return this.pingLatency; }
            set { if (this.pingLatency != value) { this.pingLatency = value; this.PingLatencyChanged?.Invoke (); } }
        }

        public event Action DiscoveryProtocolsChanged;
        public string DiscoveryProtocolsString { get { return this.discoveryProtocolsString; } private set { this.discoveryProtocolsString = value; } }
        public string[] DiscoveryProtocols {
            get { return this.discoveryProtocols; }
            // The check compares array references, not contents: a new array with the same items
            // still fires the event, while editing the current array in place does not update
            // DiscoveryProtocolsString. A null array is passed straight to string.Join, which
            // rejects it.
            set { if (this.discoveryProtocols != value) { this.discoveryProtocols = value;this.DiscoveryProtocolsString = string.Join (ViewTree.PublishGroup (57955), this.discoveryProtocols); this.DiscoveryProtocolsChanged?.Invoke (); } }
        }

        public event Action DescriptionsChanged;
        public string DescriptionsString { get { return this.descriptionsString; } private set { this.descriptionsString = value; } }
        public string[] Descriptions {
            get { return this.descriptions; }
            // Null is ignored and the old descriptions are kept; like DiscoveryProtocols, only a
            // different array reference triggers the rebuild and event.
            set { if (this.descriptions != value) { if (value != null) { this.descriptions = value; this.DescriptionsString = string.Join (ViewTree.PublishGroup (57958), this.descriptions); this.DescriptionsChanged?.Invoke (); } } }
        }

        public event Action HostnameChanged;
        public string Hostname {
            get { return this.hostname; }
            set { if (EditorStack.PublishGroup (this.hostname, value)) { this.hostname = value; this.HostnameChanged?.Invoke (); } }
        }

        /// <summary>
        /// Returns IComparable so that callers can compare values within one column; PingLatency
        /// comes back as a boxed float, and IP together with any unlisted column goes through
        /// NavigateControl.
        /// </summary>
        public IComparable GetColumnValue (DeviceInfoColumnType column) {
            switch (column) {
                case DeviceInfoColumnType.Descriptions: return this.DescriptionsString;
                case DeviceInfoColumnType.Hostname: return this.Hostname;
                case DeviceInfoColumnType.MacAddr: return this.MacAddressString;
                case DeviceInfoColumnType.MacVender: return this.MacVendor;
                case DeviceInfoColumnType.PingLatency: return this.PingLatency;
                case DeviceInfoColumnType.Protocols: return this.DiscoveryProtocolsString;
                case DeviceInfoColumnType.IP:
                default: return Utils.ConfigTypeSymbolDictionary.NavigateControl (this.IP);
            }
        }

        /// <summary>
        /// Braces in the free-text fields are doubled because the first string.Format result is
        /// itself used as a format string by the outer call; IP, MAC text and latency are inserted
        /// as they are.
        /// </summary>
        public override string ToString() {
            object[] args = ClientTable.PublishGroup (7);
            args[0] = this.IPString;
            args[1] = EscapeBraces (this.DiscoveryProtocolsString);
            args[2] = this.MacAddressString;
            args[3] = EscapeBraces (this.MacVendor);
            args[4] = EscapeBraces (this.Hostname);
            args[5] = this.PingLatency;
            args[6] = EscapeBraces (this.DescriptionsString);
            return string.Format (string.Format (ViewTree.PublishGroup (57965), args), ClientTable.PublishGroup (0));
        }

        private static string EscapeBraces (string s) {
            // A null input stays null for the whole chain; "a{b}" becomes "a{{b}}".
            return s?.Replace ("{", "{{").Replace ("}", "}}");
        }

        public System.Collections.Generic.IEnumerable<string> GetRowValues () {
            // Every text cell has one looked-up substring removed, and latency is written in
            // invariant culture, or as "" while it is NaN. The column order here differs from the
            // argument order in ToString.
            var ret = new System.Collections.Generic.List<string> { this.IPString.Replace(ViewTree.PublishGroup(214), ""), this.MacAddressString.Replace(ViewTree.PublishGroup(214), ""), this.MacVendor.Replace(ViewTree.PublishGroup(214), ""),this.DiscoveryProtocolsString.Replace(ViewTree.PublishGroup(214), ""),this.DescriptionsString.Replace(ViewTree.PublishGroup(214), ""), this.Hostname.Replace(ViewTree.PublishGroup(214), ""), float.IsNaN(this.PingLatency) ? "" : this.PingLatency.ToString(System.Globalization.CultureInfo.InvariantCulture) };
            return ret;
        }

    }
}
