namespace CoreLib
{
    /// <summary>
    /// Contains data about a particular entry.
    /// </summary>
    public class BookmarkEventArgs
    {
        // private collector instance
        private Seldevel.Controller.ICollector collector;

        public DirectoryStack ln;

        public Seldevel.Model.IHost lo;

        public object lp;

        public bool lq;

        // private ID
        private string uniqueId;

        /// <summary>
        /// Constructor for an entry.
        /// </summary>
        /// <param name="Host">Host for the entry.</param>
        /// <param name="Collector"> Collector instance for the entry.</param>
        /// <param name="Permanent">Specifies whether the entry is permanent.</param>        
        /// <param name="ConfigName">Name for the entry.</param>
        /// <param name="CollectorStatus">Collector status for the entry.</param>
        /// <param name="SentinelName">Sentinel name for the entry.</param>
        public BookmarkEventArgs(Seldevel.Model.IHost Host, Seldevel.Controller.ICollector Collector, bool Permanent, string ConfigName, Seldevel.Controller.CollectorStatus CollectorStatus, string SentinelName)
        {
            // populate data and generate new ID
            this.Collector = Collector;
            // The stack is created before any of its members are set, since every following line
            // writes into it; the host must be assigned before PublishGroup, which is given the
            // same host and permanence flag.
            this.ln = new DirectoryStack(0);
            this.ln.Host = Host;
            // The result of PublishGroup is kept in a local only and does not stop construction,
            // so the entry is built whether or not publishing succeeded.
            bool published = this.ln.PublishGroup(0, Permanent, Host);
            this.ln.Collector = Collector;
            this.ln.ConfigName = ConfigName;
            this.ln.CollectorStatus = CollectorStatus;
            this.ln.SentinelName = SentinelName;
            // lq mirrors the Permanent argument, the same value passed to PublishGroup above.
            this.lq = Permanent;
            // A new GUID is generated for every construction, so two entries built from identical
            // arguments still get different unique IDs.
            uniqueId = System.Guid.NewGuid().ToString();
            this.lo = Host;
        }

        /// <summary>
        /// Collector instance for the entry.
        /// </summary>
        public Seldevel.Controller.ICollector Collector
        {
            get
            {
                return collector;
            }

            set
            {
                collector = value;
            }
        }

        /// <summary>
        /// Collector ID.
        /// </summary>
        public string CollectorID
        {
            get
            {
                // Reads through the current Collector each time, so a null collector makes this
                // getter throw a NullReferenceException.
                return Collector.CollectorID;
            }
        }

        /// <summary>
        /// Session ID for the current entry.
        /// </summary>
        public string SessionID
        {
            get
            {
                // Like CollectorID, this depends on Collector being non-null at the time of the
                // call.
                return Collector.SessionID;
            }
        }

        /// <summary>
        /// Unique ID.
        /// </summary>
        public string UniqueID
        {
            get
            {
                return uniqueId;
            }

            // The setter is private, so the ID fixed in the constructor cannot be replaced from
            // outside the class.
            private set
            {
                uniqueId = value;
            }
        }
    }
}
