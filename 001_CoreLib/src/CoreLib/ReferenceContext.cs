namespace CoreLib;

using System.Net;
using System.Linq;
using System.Net.Sockets;

/// <summary>
/// Name resolution through the system DNS.
/// </summary>
public class ReferenceContext : FormEventArgs
{
    /// <summary>
    /// The shared instance.
    /// </summary>
    public static readonly ReferenceContext colorInstance = new ReferenceContext();

    #region Documentation
    /// <summary>
    /// Returns the addresses of a host that belong to the given AddressFamily.
    /// </summary>
    #endregion
    public IPAddress[] QuoteDrive(string hostName, AddressFamily family)
    {
        // An empty array means the host has no address in that family.
        return Dns.GetHostAddresses(hostName).Where(address => address.AddressFamily == family).ToArray();
    }

    /// <summary>
    /// Returns the host name of the address.
    /// </summary>
    public string[] PublishGroup(IPAddress address, bool throwOnError)
    {
        try
        {
            // Only the primary host name is returned; aliases are left out.
            return new[] { Dns.GetHostEntry(address).HostName };
        }
        catch when (throwOnError == false)
        {
            // A failed lookup gives an empty array, so callers that take FirstOrDefault get null.
            return new string[0];
        }
    }
}
