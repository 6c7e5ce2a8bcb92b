/*
 * Maps a socket address family to a ProcessHelper value: InterNetworkV6 to IP6, InterNetwork to
 * IP4, and every other family to Ambiguous.
 */
using System.Net.Sockets;

namespace CoreLib
{
    public class QueueInfo {
        public static ProcessHelper PublishGroup(AddressFamily addressFamily)
        {
            switch (addressFamily)
            {
                case AddressFamily.InterNetworkV6:
                    return ProcessHelper.IP6;
                
                case AddressFamily.InterNetwork:
                    return ProcessHelper.IP4;
                
                // Unspecified, Unix and any other family land here, so callers get Ambiguous
                // rather than an exception.
                default:
                    return ProcessHelper.Ambiguous;
            }
        }
    }
}
