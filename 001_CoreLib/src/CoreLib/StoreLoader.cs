using System;

namespace CoreLib
{
    /// <summary>
    /// Implementation of ITraceEventArgs type appropriate for passing as event arguments over a local or remote .NET event handler.
    /// </summary>
    [Remoting.ConstructClass(Remoting.ConstructType.TransparentProxy)]
    public class StoreLoader : Seldevel.Model.ITraceEventArgs
    {
        string m_collectorID;
        int m_hostID;
        DateTime m_traceDate;
        TimeSpan m_interval;
        int m_hop;
        bool m_complete;
        int[] m_hostIDs;
        float m_latency;
        long m_number;

        /// <summary>
        /// Only the collector, host and trace date are set here. RouteHosts stays null, HopNumber
        /// and Latency stay 0, and TraceComplete stays false until they are assigned.
        /// </summary>
        public StoreLoader(string collectorID, int hostID, DateTime traceDate)
        {
            this.CollectorID = collectorID;
            this.HostID = hostID;
            this.TraceDate = traceDate;
        }

        /// <summary>
        /// A parameterless constructor leaves every field at its default, so CollectorID and
        /// RouteHosts are null and TraceDate is DateTime.MinValue.
        /// </summary>
        public StoreLoader()
        {

        }

        /// <summary>
        /// Unique guid of collector that started host trace.
        /// </summary>
        public string CollectorID
        {
            get { return m_collectorID; }
            set { m_collectorID = value; }
        }

        /// <summary>
        /// Unique ID of host in database.
        /// </summary>
        public int HostID
        {
            get { return m_hostID; }
            set { m_hostID = value; }
        }

        /// <summary>
        /// Date and time trace was started.
        /// </summary>
        public DateTime TraceDate
        {
            get { return m_traceDate; }
            set { m_traceDate = value; }
        }

        /// <summary>
        /// Interval between ICMP packets being sent during trace.
        /// </summary>
        public TimeSpan TraceInterval
        {
            get { return m_interval; }
            set { m_interval = value; }
        }

        /// <summary>
        /// Maximum number of hops reached to host.
        /// </summary>
        public int HopNumber
        {
            get { return m_hop; }
            set { m_hop = value; }
        }

        /// <summary>
        /// Whether or not endpoint was reached.
        /// </summary>
        public bool TraceComplete
        {
            get { return m_complete; }
            set { m_complete = value; }
        }

        /// <summary>
        /// Array of host IDs in order of hops from collector to destination host.
        /// </summary>
        public int[] RouteHosts
        {
            // The array reference is handed out and stored as is, so changes made by a caller show
            // up in this object.
            get { return m_hostIDs; }
            set { m_hostIDs = value; }
        }

        /// <summary>
        /// Round trip latency of last host in route to destination host.
        /// If <PropertyReference name="TraceComplete"/> this is latest latency to host name being traceroute'd.
        /// </summary>
        public float Latency
        {
            get { return m_latency; }
            set { m_latency = value; }
        }

        /// <summary>
        /// Unique trace number for the hop name if being dispatched in stream as it completes (e.g. <PropertyReference name="TraceComplete"/> hop name dispatched when false).
        /// </summary>
        public long TraceNumber
        {
            get { return m_number; }
            set { m_number = value; }
        }
    }
}
