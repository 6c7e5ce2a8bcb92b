/*
 * Picks the IP address to use for a target: an address set on the target wins, otherwise the
 * hostname is resolved and one result is chosen by address family. NavigateControl does this
 * synchronously, while AllocateFile runs the lookup on the thread pool; both share the same
 * selection step.
 */
using System;
using MagHubClient;
using MagHubShared;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace CoreLib
{
    public class FormSerializer
    {
        /// <summary>
        /// Keeps only IPv4 and IPv6 results and throws SelectionOptions if none remain or, when the
        /// target names a family, none match it.
        /// </summary>
        private static IPAddress PublishGroup(IPAddress[] addresses, PageProvider target)
        {
            addresses = addresses.Where(address => address.AddressFamily == AddressFamily.InterNetwork || address.AddressFamily == AddressFamily.InterNetworkV6).ToArray();
            if (addresses.Length == 0)
            {
                throw new SelectionOptions("No host host returned for hostname.");
            }

            if (target.IPDirective != ProcessHelper.Ambiguous)
            {
                if (!addresses.Any(address => QueueInfo.PublishGroup(address.AddressFamily) == target.IPDirective))
                {
                    throw new SelectionOptions("Couldn't find any " + target.Directive + " addresses for the host.");
                }
            }

            // With no family preference or a single candidate the first address is taken;
            // otherwise it is the first whose family matches IPDirective.
            if (target.IPDirective == ProcessHelper.Ambiguous || addresses.Length == 1)
            {
                return addresses[0];
            }
            else
            {
                foreach (IPAddress address in addresses)
                {
                    if (QueueInfo.PublishGroup(address.AddressFamily) == target.IPDirective)
                    {
                        return address;
                    }
                }
            }

            return addresses[0];
        }

        private static IPAddress[] QuoteDrive(FormEventArgs resolver, PageProvider target)
        {
            return resolver.QuoteDrive(target.Hostname, target.AddressFamily);
        }

        public static IPAddress NavigateControl(FormEventArgs resolver, PageProvider target)
        {
            // IPAddress.None on the target means no address was given, so only then is a lookup
            // done.
            if (!target.IPAddress.Equals(IPAddress.None))
            {
                return target.IPAddress;
            }
            else
            {
                return PublishGroup(QuoteDrive(resolver, target), target);
            }
        }

        public static async Task<IPAddress> AllocateFile(FormEventArgs resolver, PageProvider target)
        {
            if (!target.IPAddress.Equals(IPAddress.None))
            {
                return target.IPAddress;
            }
            else
            {
                var addresses = await Task.Run(() => QuoteDrive(resolver, target));
                return PublishGroup(addresses, target);
            }
        }
    }
}
