namespace CoreLib
{
    /// <summary>
    /// Holds the state with which the store was opened.
    /// </summary>
    public class StoreFactory
    {
        /// <summary>
        /// Store ViewModel instance.
        /// </summary>
        private CommandDictionary timeGraphViewModel;

        /// <summary>
        /// Collector ID with which the store was opened.
        /// </summary>
        private string collectorId;

        /// <summary>
        /// Host ID with which the store was opened.
        /// </summary>
        private int hostId;

        /// <summary>
        /// Indicates whether Timegraph was open when the store was opened.
        /// </summary>
        private bool timegraphAdded;

        /// <summary>
        /// StoreFactory class constructor.
        /// </summary>
        public StoreFactory()
        {
        }

        /// <summary>
        /// Store ViewModel instance.
        /// </summary>
        public CommandDictionary NewTimeGraphVM
        {
            // Nothing is assigned in the constructor, so this returns null until a caller sets it.
            get
            {
                return timeGraphViewModel;
            }

            set
            {
                timeGraphViewModel = value;
            }
        }

        /// <summary>
        /// Store collector ID with which the store was opened.
        /// </summary>
        public string CollectorID
        {
            get
            {
                // Null until set; the constructor leaves every field at its default value.
                return collectorId;
            }

            set
            {
                collectorId = value;
            }
        }

        /// <summary>
        /// Host ID with which the store was opened.
        /// </summary>
        public int HostID
        {
            get
            {
                // Defaults to zero when never set, so zero cannot be told apart from a store
                // opened without a host ID.
                return hostId;
            }

            set
            {
                hostId = value;
            }
        }

        /// <summary>
        /// Indicates whether Timegraph was open when the store was opened.
        /// </summary>
        public bool TimegraphAdded
        {
            get
            {
                // Defaults to false, meaning a store whose state was never recorded reads as
                // opened without a time graph.
                return timegraphAdded;
            }

            set
            {
                timegraphAdded = value;
            }
        }
    }
}
