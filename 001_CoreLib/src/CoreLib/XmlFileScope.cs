namespace CoreLib
{
    using ScreenService;
    using Seldevel.Controller;
    using Seldevel.Settings;
    using Seldevel.ViewModel;
    using System;

    /// <summary>
    /// Base for data scopes: holds column definitions, display and general settings, and reports
    /// errors through OnDataChanged.
    /// </summary>
    public abstract class XmlFileScope : IDisposable
    {
        public readonly BitmapQueue ColumnQueue;
        BitmapTable colDefs;
        BitmapTable defaultColDefs;
        public DisplaySettings DisplaySettings;
        GeneralSettings generalSettings;
        public event FileConverter OnDataChanged;

        /// <summary>
        /// -1 until CloseComponent assigns a value.
        /// </summary>
        private long increment = -1;
        private long _agentID { get { return increment; } set { increment = value; } }
        public long FindAssistant() { return _agentID; }
        /// <summary>
        /// Stores the value first, so UnregisterPlugin handlers reading FindAssistant see the new
        /// one.
        /// </summary>
        public void CloseComponent(long value)
        {
            _agentID = value;
            UnregisterPlugin?.Invoke(_agentID);
        }




        public XmlFileScope(IPingServer aware, DisplaySettings displaySettings, GeneralSettings generalSettings)
        {
            this.aware = aware;
            ColumnQueue = new BitmapQueue();
            // Live scrolling starts on and its setter is private, so subclasses cannot turn it
            // off.
            IsLiveScrolling = true;
            DisplaySettings = displaySettings;
            this.GeneralSettings = generalSettings;
        }

        public BitmapTable ColDefs
        {
            get { return colDefs; }
            protected set { colDefs = value; }
        }

        public BitmapTable DefaultColDefs
        {
            get { return defaultColDefs; }
            protected set { defaultColDefs = value; }
        }

        public GeneralSettings GeneralSettings
        {
            get { return generalSettings; }
            set { generalSettings = value; }
        }

        /// <summary>
        /// Errors are handed to listeners rather than thrown; with none attached they are dropped.
        /// </summary>
        protected void Raise(Exception exception)
        {
            if (OnDataChanged != null)
                OnDataChanged(exception);

        }




        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        public virtual void Dispose()
        {
        }
        public event Action<long> UnregisterPlugin;

        public abstract bool PublishGroup(string token, out ICollector collector);
        public abstract string QuoteDrive();
        public abstract void NavigateControl(string value);
        public abstract TimeSpan AllocateFile();
        public abstract void FindXmlFile(TimeSpan delay);
        public abstract AddinManager TgvmCollection { get; protected set; }
        protected IPingServer aware;

        bool isLiveScrolling;

        public bool IsLiveScrolling
        {
            get { return isLiveScrolling; }
            private set { isLiveScrolling = value; }
        }
    }
}
