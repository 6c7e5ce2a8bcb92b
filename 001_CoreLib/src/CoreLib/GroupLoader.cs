using System;
using System.Net;

namespace CoreLib
{
    /// <summary>
    /// The outcome of one discovery ping (ServerFactory): who answered and how fast, or the status
    /// text when nothing answered.
    /// </summary>
    public class GroupLoader
    {
        public GroupLoader(IPAddress destination, IPAddress replyFrom, TimeSpan roundTrip, string status)
        {
            Destination = destination;
            ReplyFrom = replyFrom;
            RoundTrip = roundTrip;
            Status = status;
        }

        public GroupLoader(IPAddress destination, string status) : this(destination, null, TimeSpan.Zero, status) { }

        public IPAddress Destination { get; }
        public IPAddress ReplyFrom { get; }
        public TimeSpan RoundTrip { get; }
        public string Status { get; }
    }
}
