/*
 * Interface mapping an IPAddress and a flag to strings, and a string plus AddressFamily to
 * IPAddress arrays.
 */
using System.Net;
using System.Net.Sockets;

namespace CoreLib
{
    public interface FormEventArgs
    {
        string[] PublishGroup(IPAddress colorInstance, bool nextAddress);
        IPAddress[] QuoteDrive(string colorInstance, AddressFamily nextAddress);
    }
}
