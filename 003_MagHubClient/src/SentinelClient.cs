using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace MagHubClient
{
    /// <summary>
    /// The hub client of a program that runs traces for another one.
    /// </summary>
    public class SentinelClient : ClientBase
    {
        public SentinelClient(string magHubServer, string sentinelUniqueID, long sentinelID) : base(magHubServer, "sentinel", sentinelUniqueID)
        {
            SentinelID = sentinelID;
        }

        public string SentinelUniqueID => UniqueID;

        public long SentinelID { get; }
    }

    /// <summary>
    /// A sentinel that may also ask the hub to start a trace of its own.
    /// </summary>
    public class MagnetoSentinelClient : SentinelClient
    {
        public MagnetoSentinelClient(string magHubServer, string sentinelUniqueID, long sentinelID) : base(magHubServer, sentinelUniqueID, sentinelID)
        {
        }

        /// <summary>
        /// Registers a trace with the hub; the answer is the target's address and host name.
        /// </summary>
        public async Task<Pair> CreateNewTrace(string targetDescription, TimeSpan traceInterval, string configID)
            => new Pair(await Request<string[]>(HttpMethod.Post, "sentinels/" + SentinelUniqueID + "/traces",
                new { TargetDescription = targetDescription, TraceInterval = (long)traceInterval.TotalMilliseconds, ConfigID = configID }).ConfigureAwait(false));

        /// <summary>
        /// The hub refuses a trial account's traces with Payment Required.
        /// </summary>
        protected override Exception OnRequestFailed(int statusCode, string text)
            => statusCode == (int)HttpStatusCode.PaymentRequired ? new TrialAccountException() : base.OnRequestFailed(statusCode, text);
    }

    /// <summary>
    /// Two texts, read by index.
    /// </summary>
    public class Pair
    {
        private readonly string[] items;

        public Pair(string[] items)
        {
            this.items = items;
        }

        public string this[int index] => items[index];
    }

    /// <summary>
    /// Address helpers of the hub sessions.
    /// </summary>
    public static class IP
    {
        public static string GenerateRandomMagnetoSessionId() => Guid.NewGuid().ToString("N");

        public static IPAddress Parse(string address) => IPAddress.Parse(address);
    }

    /// <summary>
    /// The hub account is a trial one, which may not start traces.
    /// </summary>
    public class TrialAccountException : Exception
    {
    }

    /// <summary>
    /// A trace on a sentinel could not be started; Code 100 stands for a trial account.
    /// </summary>
    public class MagnetoNewTraceException : Exception
    {
        public int Code { get; set; }

        public new string Message { get; set; }
    }
}
