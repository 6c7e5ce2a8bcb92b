using Seldevel.Controller;
using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// Represents a summary item that can be captured in a summary or
    /// used to promote a host name in tracer on an MVC control such as a tree.
    /// </summary>
    [Remoting.ConstructClass(Remoting.ConstructType.TransparentProxy)]
    public class Store : ISummaryItem
    {
        /// <summary>
        /// Plain data holder for a summary item. The collector, host and database IDs are stored
        /// separately and nothing here keeps them consistent with each other.
        /// </summary>
        string m_collectorID;
        int m_hostID;
        int m_dbID;
        /// <summary>
        /// HostEvents and Collector stay null until assigned, so callers must check them before
        /// use.
        /// </summary>
        IHostEvents m_events;
        ICollector m_collector;

        /// <summary>
        /// A parameterless constructor lets the item be built first and then filled through its
        /// setters.
        /// </summary>
        public Store()
        {

        }

        /// <summary>
        /// Collector ID that summary item originates from.
        /// </summary>
        public string CollectorID
        {
            get { return m_collectorID; }
            set { m_collectorID = value; }
        }

        /// <summary>
        /// Host ID as assigned by collector that returned the status.
        /// </summary>
        public int HostID
        {
            get { return m_hostID; }
            set { m_hostID = value; }
        }

        /// <summary>
        /// ID assigned to host in database.
        /// </summary>
        public int DbID
        {
            get { return m_dbID; }
            set { m_dbID = value; }
        }

        /// <summary>
        /// IHostEvents object for this host if it has been promoted to a live item being monitored.
        /// </summary>
        public IHostEvents HostEvents
        {
            get { return m_events; }
            set { m_events = value; }
        }

        /// <summary>
        /// ICollector object that owns collector ID for this host.
        /// </summary>
        public ICollector Collector
        {
            get { return m_collector; }
            set { m_collector = value; }
        }
    }
}
