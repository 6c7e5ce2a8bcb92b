/*
 * Holds the outcome of a ping to one target: either a reply with its source address, latency and
 * status text, or just a status message. ToString picks one of two formats, depending on whether
 * the reply address is the GroupFactory.colorInstance object.
 */
using System;
using System.Net;
using Seldevel.NetworkDiscovery;

namespace CoreLib {
    public class PingResult {
        private IPAddress replyAddress;
        private IPAddress targetAddress;
        private TimeSpan latency;
        private string statusMessage;

        public PingResult (IPAddress targetAddress, IPAddress replyAddress, TimeSpan latency, string statusMessage) { this.TargetAddress = targetAddress; this.ReplyAddress = replyAddress; this.Latency = latency; this.StatusMessage = statusMessage; }
        /// <summary>
        /// This constructor leaves ReplyAddress null and Latency zero.
        /// </summary>
        public PingResult (IPAddress targetAddress, string statusMessage) { this.TargetAddress = targetAddress; this.StatusMessage = statusMessage; }

        /// <summary>
        /// IPAddress does not overload ==, so this is a reference check that matches only that
        /// exact object.
        /// </summary>
        public bool HasSentinelReply { get { return this.ReplyAddress == GroupFactory.colorInstance; } }

        public IPAddress ReplyAddress { get => this.replyAddress; private set => this.replyAddress = value; }
        public IPAddress TargetAddress { get => this.targetAddress; private set => this.targetAddress = value; }
        public TimeSpan Latency { get => this.latency; private set => this.latency = value; }
        public string StatusMessage { get => this.statusMessage; private set => this.statusMessage = value; }

        public override string ToString() {
            return this.HasSentinelReply ? string.Format (ViewTree.PublishGroup (58243), this.TargetAddress) : string.Format (ViewTree.PublishGroup (58286), this.TargetAddress, this.ReplyAddress, this.Latency.TotalMilliseconds, this.StatusMessage);
        }
    }
}
