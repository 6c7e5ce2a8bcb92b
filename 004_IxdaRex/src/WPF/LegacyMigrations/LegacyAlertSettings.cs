/*
 * Holds alert settings as plain data types nested in one static class. An abstract Alert has two
 * concrete kinds. An AlertEvent hierarchy splits into EventSupported, EventUnsupported and
 * EventNotMigrated branches, whose subclasses carry per-action settings. Defaults come from
 * constructors and property initialisers, several of them strings from
 * MemoryConverter.PublishGroup. EventType pairs action kinds with readable Description text, but
 * nothing here ties an event's EventType value to its class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace IxdaRex.WPF.LegacyMigrations
{
    public static class LegacyAlertSettings
    {
        /// <summary>
        /// Values are explicit, 0 to 3. An unset NotificationType property holds 0, which is
        /// ntNotifyEachBad.
        /// </summary>
        public enum NotificationType
        {
            ntNotifyEachBad = 0,

            ntNotifyFirstEvent = 1,

            ntNotifyWhenGood = 2,

            ntNotifyEachGood = 3
        }


        public abstract class Alert : ProjectLayout
        {
            /// <summary>
            /// Starts with an empty GlobalMaskAssociations list and TraceCount 10. The public
            /// setter can still replace the list, including with null.
            /// </summary>
            protected Alert()
            {
                GlobalMaskAssociations = new List<string>();
                TraceCount = 10;
            }
            public int TraceCount { get; set; }
            public List<string> GlobalMaskAssociations { get; set; }
            public int Number { get; set; }
            public string ConditionType { get; set; }
            public string Name { get; set; }
            public int EventCount { get; set; }

            /// <summary>
            /// Marked Obsolete, so any code that reads or writes CRC or ShowIndicatorOnGraph gets a
            /// compiler warning.
            /// </summary>
            [Obsolete]
            [MethodContext]
            public string CRC { get; set; }

            [Obsolete]
            [MethodContext]
            public string ShowIndicatorOnGraph { get; set; }
        }

        public class AlertWithLatencyCondition : Alert
        {
            /// <summary>
            /// Defaults are BadTraceCount 10 and AlertSpeed 500. Events has no setter, so this list
            /// instance lasts for the object's life: callers can add or remove items but cannot
            /// swap the list.
            /// </summary>
            public AlertWithLatencyCondition()
            {
                BadTraceCount = 10;
                AlertSpeed = 500;

                Events = new List<AlertEvent>();
            }

            public int BadTraceCount { get; set; }
            public int AlertSpeed { get; set; }

            public List<AlertEvent> Events { get; }
        }

        /// <summary>
        /// Adds no members, so only its type sets it apart, and unlike AlertWithLatencyCondition it
        /// has no Events list.
        /// </summary>
        public class AlertWithUnsupportedCondition : Alert
        {

        }

        public enum EventType
        {
            /// <summary>
            /// Unknown = 0 is what an unset EventType property holds.
            /// </summary>
            [Description("Unknown alert event type")]
            Unknown = 0,
            [Description("Add a comment in time graph")]
            AddTimeGraphComment = 1,
            [Description("Add to summary screen")]
            AddToSummary = 2,
            [Description("Remove from summary screen")]
            RemoveFromSummary = 3,
            [Description("Launch an executable")]
            LaunchExecutable = 4,
            [Description("Log to file")]
            LogToFile = 5,
            [Description("Play a sound")]
            PlaySound = 6,
            [Description("Send an email")]
            SendEmail = 7,
            [Description("Tray icon change / notification")]
            TrayNotification = 8,
            [Description("Web REST call (http or https)")]
            RestCall = 9,
        }

        public abstract class AlertEvent : ProjectLayout
        {
            protected AlertEvent()
            {
            }

            public EventType EventType { get; set; }

            /// <summary>
            /// Stored separately from EventType, and neither setter updates the other.
            /// </summary>
            public string EventTypeName { get; set; }

            public NotificationType NotificationType { get; set; }
        }

        public abstract class EventSupported : AlertEvent
        {
            protected EventSupported()
                : base()
            {
            }
        }

        public class EventUnsupported : AlertEvent
        {
            public EventUnsupported()
                : base()
            {
            }
        }

        public class EventNotMigrated : AlertEvent
        {
            public EventNotMigrated()
                : base()
            {
            }

            /// <summary>
            /// Virtual so that subclasses can give a default. It stays null in EventSummaryAdd and
            /// EventSummaryRemove, which do not override it, while EventLaunchExecutable supplies
            /// one.
            /// </summary>
            public virtual string MigrationLink { get; set; }
        }

        /// <summary>
        /// Derives from EventUnsupported, so time-graph comments sit in the unsupported branch even
        /// though CommentMessage has a default.
        /// </summary>
        public class EventTimegraphComment : EventUnsupported
        {
            public EventTimegraphComment()
                : base()
            {
            }

            public string CommentMessage { get; set; } = MemoryConverter.PublishGroup(55372);
        }

        public class EventSummaryAdd : EventNotMigrated
        {
            public EventSummaryAdd()
                : base()
            {
            }

            /// <summary>
            /// SetFocus defaults to false and SummaryScreen to null.
            /// </summary>
            public bool SetFocus { get; set; }
            public string SummaryScreen { get; set; }
        }

        public class EventSummaryRemove : EventNotMigrated
        {
            public EventSummaryRemove()
                : base()
            {
            }

            public string SummaryScreen { get; set; }
        }

        public class EventLaunchExecutable : EventNotMigrated
        {
            public EventLaunchExecutable()
                : base()
            {
            }

            public string ExeName { get; set; }
            public string Parameters { get; set; }
            public override string MigrationLink { get; set; } = MemoryConverter.PublishGroup(55415);
        }

        public class EventLogToFile : EventSupported
        {
            public EventLogToFile()
                : base()
            {
            }



            public string LogFileNameMask { get; set; } = MemoryConverter.PublishGroup(55448);

            /// <summary>
            /// Obsolete with a message, so any use warns with that text. DisplayName gives the
            /// label Route times to TypeDescriptor-based editors.
            /// </summary>
            [Obsolete("entry template changed")]
            [DisplayName("Route times")]
            public bool LogFullRoute { get; set; }
        }


        public class EventPlaySound : EventSupported
        {
            public EventPlaySound()
                : base()
            {
            }

            public string SoundFile { get; set; }
        }

        public class EventSendEmail : EventSupported
        {
            public EventSendEmail()
                : base()
            {
            }

            public string EMailAddress { get; set; }
            /// <summary>
            /// Subject, HTML and body default to strings from MemoryConverter.PublishGroup, while
            /// EMailAddress starts as null.
            /// </summary>
            public string EMailSubject { get; set; } = MemoryConverter.PublishGroup(55467);
            public string EMailHTML { get; set; } = MemoryConverter.PublishGroup(55512);

            public string EMailBody { get; set; } = MemoryConverter.PublishGroup(56290);

            /// <summary>
            /// Nullable, so null means no value was set, which is distinct from 0.
            /// </summary>
            [DisplayName("Maximum send frequency")]
            [Obsolete]
            public int? EMailFrequency { get; set; }

            [DisplayName("Time to wait before send")]
            [Obsolete]
            public int? EMailWait { get; set; }

        }


        public class EventTrayNotification : EventSupported
        {
            public EventTrayNotification()
                : base()
            {

            }

            /// <summary>
            /// By default the tray icon changes (ChangeTray true) but no popup appears (TrayPopup
            /// false).
            /// </summary>
            public bool TrayPopup { get; set; }
            public bool ChangeTray { get; set; } = true;
            public string PopupText { get; set; } = MemoryConverter.PublishGroup(56714);
        }

        public class EventRestCall : EventSupported
        {
            public EventRestCall()
                : base()
            {
            }

            public string RESTAddress { get; set; } = MemoryConverter.PublishGroup(56743);
            public string RESTBody { get; set; } = MemoryConverter.PublishGroup(56830);
            /// <summary>
            /// Defaults are RESTRetryTime 60 and DiscardDuplicateFailures true. Address, body and
            /// method default to strings from MemoryConverter.PublishGroup.
            /// </summary>
            public int RESTRetryTime { get; set; } = 60;
            public bool DiscardDuplicateFailures { get; set; } = true;
            public string RESTMethod { get; set; } = MemoryConverter.PublishGroup(56992);
        }
    }
}
