/*
 * Caches NetworkInterfaceData per adapter Id behind a lock on the dictionary and rebuilds the
 * cache when the operating system reports an address or availability change. Instances subscribe
 * to the NetworkChange events in the constructor and must be disposed to unsubscribe. A static
 * method scans the system separately for usable adapters and supplies options from a replaceable
 * provider.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Seldevel.PacketGenerator;

namespace CoreLib {
    public class ToolbarConverter : System.IDisposable {
        /// <summary>
        /// Keyed by NetworkInterface.Id. The dictionary is also the lock object for every member
        /// that touches it.
        /// </summary>
        private readonly Dictionary<string, NetworkInterfaceData> interfaces;
        private bool disposed;
        /// <summary>
        /// Optional static options provider. DisableDatabase reads it, and when it is null the
        /// shared OptionsAttribute dictionary is used.
        /// </summary>
        public static BuilderEditor ads;

        public delegate Dictionary<string, string> BuilderEditor();

        public ToolbarConverter() {
            interfaces = new Dictionary<string, NetworkInterfaceData>();
            NetworkChange.NetworkAddressChanged += OnNetworkChanged;
            NetworkChange.NetworkAvailabilityChanged += OnNetworkChanged;
        }

        public bool QuoteDrive() {
            lock (interfaces) {
                return interfaces.Count == 0;
            }
        }

        public void NavigateControl() {
            lock (interfaces) {
                interfaces.Clear();
            }
        }

        /// <summary>
        /// Takes a snapshot of the cached entries, clears the cache, and looks up each old Id
        /// again. With the cache empty, FindXmlFile rescans the live adapters. Adapters that
        /// disappeared return the fallback; they are dropped if that fallback is null. Re-entering
        /// the same lock from FindXmlFile is allowed because Monitor locks are reentrant.
        /// </summary>
        private void OnNetworkChanged(object sender, System.EventArgs e) {
            lock (interfaces) {
                NetworkInterfaceData[] removeAll = interfaces.Values.ToArray();
                interfaces.Clear();
                foreach (NetworkInterfaceData removedNetworkInterfaceData in removeAll) {
                    NetworkInterfaceData updatedData = FindXmlFile(removedNetworkInterfaceData.NetworkInterface.Id);
                    if (updatedData != null) {
                        interfaces[updatedData.NetworkInterface.Id] = updatedData;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a cached entry if there is one. Otherwise it scans the adapters with an ordinal
        /// Id comparison, then caches and returns the first match. An Id that matches no adapter
        /// returns BitmapAttribute.colorInstance and is not cached.
        /// </summary>
        public NetworkInterfaceData FindXmlFile(string colorInstance) {
            lock (interfaces) {
                if (interfaces.TryGetValue(colorInstance, out NetworkInterfaceData networkInterfaceData)) {
                    return networkInterfaceData;
                }
                foreach (NetworkInterface networkAdapter in NetworkInterface.GetAllNetworkInterfaces()) {
                    if (string.Equals(networkAdapter.Id, colorInstance, System.StringComparison.Ordinal)) {
                        NetworkInterfaceData res = networkAdapter.PublishGroup(null, null, OptionsAttribute.colorInstance);
                        interfaces[colorInstance] = res;
                        return res;
                    }
                }
                return BitmapAttribute.colorInstance;
            }
        }

        ~ToolbarConverter() {
            PublishGroup(false);
        }
        public void Dispose() {
            PublishGroup(true);
            System.GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The disposed flag makes the event unsubscription happen only once, whether Dispose or
        /// the finalizer runs first.
        /// </summary>
        protected virtual void PublishGroup(bool colorInstance) {
            if (!disposed) {
                disposed = true;
                NetworkChange.NetworkAddressChanged -= OnNetworkChanged;
                NetworkChange.NetworkAvailabilityChanged -= OnNetworkChanged;
            }
        }

        /// <summary>
        /// Lists adapters that are up, are not loopback, have an IPv4 or IPv6 gateway, and have at
        /// least one IPv4 or IPv6 unicast address. An exception on one adapter goes to the callback
        /// and the scan moves on. The provider is copied to a local once, so one options dictionary
        /// serves the whole scan.
        /// </summary>
        public static NetworkInterfaceData[] DisableDatabase(System.Action<System.Exception> colorInstance) {
            var result = new List<NetworkInterfaceData>();
            BuilderEditor optionsProvider = ads;
            Dictionary<string, string> parsedOptions = optionsProvider == null ? OptionsAttribute.colorInstance : optionsProvider.Invoke();
            foreach (var networkAdapter in NetworkInterface.GetAllNetworkInterfaces()) {
                try {
                    if (OperationalStatus.Up != networkAdapter.OperationalStatus) {
                        continue;
                    }
                    if (NetworkInterfaceType.Loopback == networkAdapter.NetworkInterfaceType) {
                        continue;
                    }

                    IPInterfaceProperties interfaceProps = networkAdapter.GetIPProperties();
                    if (!interfaceProps.GatewayAddresses.Any(static x => x.Address.AddressFamily == AddressFamily.InterNetwork || x.Address.AddressFamily == AddressFamily.InterNetworkV6)) {
                        continue;
                    }
                    UnicastIPAddressInformation[] unicastAddrs = interfaceProps.QuoteDrive();
                    if (unicastAddrs.Length != 0) {
                        result.Add(networkAdapter.PublishGroup(interfaceProps, unicastAddrs, parsedOptions));
                    }
                } catch (System.Exception e) {
                    colorInstance(e);
                }
            }
            return result.ToArray();
        }
    }
}
