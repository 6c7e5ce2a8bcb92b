namespace CoreLib
{
    public partial class StoreScope
    {
        /// <summary>
        /// One queued write request. The worker groups these by SessionID and picks the target file
        /// from TimeStamp.
        /// </summary>
        internal class ProjectTable
        {
            /// <summary>
            /// When set, the worker raises ClearMenuItem for the session after its batch is
            /// written.
            /// </summary>
            private bool _newlyPersisted;

            private LineService _persistTraceAction;

            private string _sessionId;

            private long _timeStamp;

            public bool NewlyPersisted
            {
                get => _newlyPersisted;
                set => _newlyPersisted = value;
            }

            public LineService PersistTraceAction
            {
                get => _persistTraceAction;
                set => _persistTraceAction = value;
            }

            public string SessionID
            {
                get => _sessionId;
                set => _sessionId = value;
            }

            public long TimeStamp
            {
                get => _timeStamp;
                set => _timeStamp = value;
            }
        }
    }
}
