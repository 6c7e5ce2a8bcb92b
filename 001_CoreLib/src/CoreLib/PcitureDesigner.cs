using System;
using Newtonsoft.Json;

namespace CoreLib
{
    /// <summary>
    /// Contains information conveyed by a tracer for an individual hop in
    /// reaching a host name or address being traced.
    /// </summary>
    [Remoting.ConstructClass(Remoting.ConstructType.TransparentProxy)]
    public class PcitureDesigner: Seldevel.Model.ITraceResult
    {
        string m_collectorID;
        int m_number;
        DateTime m_date;
        UInt16 m_seq;
        float m_latency;
        int m_hostID;
        string m_strError;
        bool m_isEndpoint;
        bool m_timedOut;
        bool m_complete;
        
        public PcitureDesigner()
        {
            // Latency starts as NaN rather than 0 so that a hop with no measurement can be told
            // apart from one with a measured latency of 0 ms.
            this.CollectorID = string.Empty;
            this.TraceNumber = 0;
            this.SeqNumber = 0;
            // The trace date is set to the time of construction in UTC. Deserialized values
            // replace it when the JSON carries a date.
            this.TraceDate = DateTime.UtcNow;
            this.Latency = float.NaN;
            this.HopHostID = 0;
            this.ErrorMsg = string.Empty;
            this.IsEndpoint = false;
            this.TimedOut = false;
            this.Completed = false;
        }

        /// <summary>
        /// Builds an error result. ErrorMsg carries the message and every other field keeps the
        /// same defaults as the parameterless constructor.
        /// </summary>
        public PcitureDesigner(string err, string id)
        {
            this.CollectorID = id;
            this.TraceNumber = 0;
            this.SeqNumber = 0;
            this.TraceDate = DateTime.UtcNow;
            this.Latency = float.NaN;
            this.HopHostID = 0;
            this.ErrorMsg = err;
            this.IsEndpoint = false;
            this.TimedOut = false;
            this.Completed = false;
        }

        /// <summary>
        /// Unique ID of collector instance executing the trace across specified host.
        /// </summary>
        public string CollectorID
        {
            get { return m_collectorID; }
            set { m_collectorID = value; }
        }

        /// <summary>
        /// Unique number assigned to trace route sequence after a host or connection event is queued for
        /// polling by a collector.
        /// </summary>
        public int TraceNumber
        {
            get { return m_number; }
            set { m_number = value; }
        }

        /// <summary>
        /// Date and time trace hop was polled by collector.
        /// </summary>
        public DateTime TraceDate
        {
            get { return m_date; }
            set { m_date = value; }
        }

        /// <summary>
        /// Endpoint hop number if <PropertyReference name="Completed"/>, 
        /// or otherwise the number of hops from local collector to reach host.
        /// </summary>
        public UInt16 SeqNumber
        {
            get { return m_seq; }
            set { m_seq = value; }
        }

        /// <summary>
        /// Round trip latency to host name in milleseconds.
        /// </summary>
        public float Latency
        {
            get { return m_latency; }
            set { m_latency = value; }
        }

        /// <summary>
        /// Unique host ID in database.
        /// </summary>
        public int HopHostID
        {
            get { return m_hostID; }
            set { m_hostID = value; }
        }

        /// <summary>
        /// Exception message from last error polling host name for this trace hop.
        /// </summary>
        public string ErrorMsg
        {
            get { return m_strError; }
            set { m_strError = value; }
        }

        /// <summary>
        /// Whether or not latest hop is the endpoint being traced.
        /// </summary>
        public bool IsEndpoint
        {
            get { return m_isEndpoint; }
            set { m_isEndpoint = value; }
        }

        /// <summary>
        /// Whether or not collector is not reachable, or host might be configured to not return ICMP responses.
        /// </summary>
        public bool TimedOut
        {
            get { return m_timedOut; }
            set { m_timedOut = value; }
        }

        /// <summary>
        /// Whether or not the destination host of this hop name result is reached.
        /// </summary>
        public bool Completed
        {
            get { return m_complete; }
            set { m_complete = value; }
        }

        /// <summary>
        /// Factory method that instantiates a PcitureDesigner from JSON of the key information from a ITraceResult type interface.
        /// </summary>
        /// <param name="service">JSON string containing a serialized ITraceResult type.</param>
        /// <returns>Instance of PcitureDesigner type containing information from <paramref name="service"/>.</returns>
        public static PcitureDesigner Deserialize(string service)
        {
            try
            {
                // Properties missing from the JSON keep the defaults set by the parameterless
                // constructor, including a NaN latency.
                return JsonConvert.DeserializeObject<PcitureDesigner>(service);
            }
            catch (Exception ex)
            {
                // Any parse failure is turned into a result whose ErrorMsg holds the exception
                // text and whose CollectorID is empty, so callers get an object back instead of an
                // exception.
                return new PcitureDesigner(ex.Message, string.Empty);
            }
        }

        /// <summary>
        /// Serializes this PcitureDesigner instance into JSON.
        /// </summary>
        /// <returns>JSON string of this PcitureDesigner instance.</returns>
        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public override string ToString()
        {
            return string.Format("{0}\t({1}ms)\t{2}", this.SeqNumber, this.HopHostID, this.Latency.ToString("0.##"), this.ErrorMsg);
        }
    }
}
