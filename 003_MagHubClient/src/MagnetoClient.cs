using System.Net.Http;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using MagHubShared;

namespace MagHubClient
{
    /// <summary>
    /// The hub client of a program that runs traces on sentinels: it manages its sentinels and
    /// sends them messages.
    /// </summary>
    public class MagnetoClient : ClientBase
    {
        public MagnetoClient(string magHubServer, string magnetoUniqueID) : base(magHubServer, "magneto", magnetoUniqueID)
        {
            MagnetoMessageOutboxQueue.LinkTo(new ActionBlock<object>(PostOutboundMessage));
        }

        public string MagnetoUniqueID => UniqueID;

        /// <summary>
        /// Messages for the hub that nothing waits a reply to.
        /// </summary>
        public BufferBlock<object> MagnetoMessageOutboxQueue { get; } = new BufferBlock<object>();

        public Task<SentinelInfo[]> GetClusterSentinels() => Request<SentinelInfo[]>(HttpMethod.Get, "magneto/" + MagnetoUniqueID + "/sentinels");

        public Task<SentinelInfo> CreateSentinel(string name) => Request<SentinelInfo>(HttpMethod.Post, "magneto/" + MagnetoUniqueID + "/sentinels", new { Name = name });

        public Task DeleteSentinel(string sentinelUniqueID) => Request<object>(HttpMethod.Delete, "sentinels/" + sentinelUniqueID);

        /// <summary>
        /// A sentinel and the number of sessions it runs: all of them and those of this program.
        /// </summary>
        public async Task<(int allSessions, int associatedSessions, SentinelInfo si)> GetSentinelInfo(long sentinelID)
        {
            var answer = await Request<SentinelSessions>(HttpMethod.Get, "magneto/" + MagnetoUniqueID + "/sentinels/" + sentinelID).ConfigureAwait(false);
            return (answer.AllSessions, answer.AssociatedSessions, answer.Info);
        }

        /// <summary>
        /// Has the hub mail a sentinel's configuration link.
        /// </summary>
        public async Task<(bool success, string message)> SendMagicLink(string recipient, string sentinelUniqueID)
        {
            var answer = await Request<HubResult>(HttpMethod.Post, "sentinels/" + sentinelUniqueID + "/magiclink", new { Recipient = recipient }).ConfigureAwait(false);
            return (answer.Success, answer.Result);
        }

        /// <summary>
        /// A link that configures any machine as a sentinel of this program.
        /// </summary>
        public async Task<(bool success, string result)> GetAutoSentinelConfigLink()
        {
            var answer = await Request<HubResult>(HttpMethod.Get, "magneto/" + MagnetoUniqueID + "/autoconfiglink").ConfigureAwait(false);
            return (answer.Success, answer.Result);
        }

        private class SentinelSessions
        {
            public int AllSessions { get; set; }
            public int AssociatedSessions { get; set; }
            public SentinelInfo Info { get; set; }
        }
    }

    /// <summary>
    /// The hub's answer to a call that succeeds or not, with a text.
    /// </summary>
    public class HubResult
    {
        public bool Success { get; set; }
        public string Result { get; set; }
    }
}
