using System;

namespace CoreLib
{
    /// <summary>
    /// Proxy image of remote ISummaryChangedEventArgs type that is convertible to proxy type on client-side.
    /// </summary>
    [Remoting.ConstructClass(Remoting.ConstructType.TransparentProxy)]
    public class PackageOptions: Seldevel.Model.ISummaryChangedEventArgs
    {
        /// <summary>
        /// Plain data holder for a summary change notice; every field keeps its default until a
        /// setter assigns it, so CollectorID and SummaryGuid are null and HostID is 0.
        /// </summary>
        Seldevel.Model.SummaryChangeType type;
        int m_hostID;
        string m_collectorID;
        string m_guid;

        /// <summary>
        /// A parameterless constructor lets the object be built first and then filled through its
        /// setters.
        /// </summary>
        public PackageOptions()
        {

        }

        /// <summary>
        /// Type of change to host or collector.
        /// </summary>
        public Seldevel.Model.SummaryChangeType ChangeType
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Unique host ID in database.
        /// </summary>
        public int HostID
        {
            get { return m_hostID; }
            set { m_hostID = value; }
        }

        /// <summary>
        /// Unique collector ID with respect to earliest date/time it was started.
        /// </summary>
        public string CollectorID
        {
            get { return m_collectorID; }
            set { m_collectorID = value; }
        }

        /// <summary>
        /// Unique summary ID.
        /// </summary>
        public string SummaryGuid
        {
            get { return m_guid; }
            set { m_guid = value; }
        }
    }
}
