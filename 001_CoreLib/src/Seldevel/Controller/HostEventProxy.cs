/*
 * Stands in for the PathStack host event publisher on the remote side: event subscriptions are
 * forwarded through the Remotable base rather than stored, and only the identifying ContractID and
 * HostID travel across. The remaining classes are plain event-argument carriers with settable
 * properties, plus an exception for a collector that cannot start before an import.
 */
using CoreLib;
using Remoting;
using System;
using System.Runtime.Serialization;
using Seldevel.Common;
using Seldevel.Model;
using static Seldevel.Common.LocalizationStore;

namespace Seldevel.Controller
{
    /// <summary>
    /// Proxy instance of HostEvents for use on Contractor
    /// </summary>
    [ConstructClass(ConstructType.Surrogate)]
    public class HostEventProxy : Remotable, IHostEvents
	{
        #region DataContract Serializable Members

        public HostEventProxy() { }

        #endregion

        #region IHostEvents Members
        /// <summary>
        /// Add and remove pass the same PublishGroup key, so a later removal matches the earlier
        /// subscription; no handler list is kept in this class.
        /// </summary>
        public event CoreLib.AspectConverter TraceHop
        {
            add
            {
                SubscribeEvent(value, ViewTree.PublishGroup(83837));
            }

            remove
            {
                UnsubscribeEvent(value, ViewTree.PublishGroup(83837));
            }
        }
        /// <summary>
        /// Uses a different key from TraceHop, so subscriptions to the two events are tracked apart
        /// even when one handler object is used for both.
        /// </summary>
        public event CoreLib.DiskFactory HostNameChanged
        {
            add
            {
                SubscribeEvent(value, ViewTree.PublishGroup(81844));
            }

            remove
            {
                UnsubscribeEvent(value, ViewTree.PublishGroup(81844));
            }
        }

        public int HostID { get; set; }
        #endregion

        #region Implicit conversions between HostEventProxy and HostEvents
        /// <summary>
        /// Copies only the identity of the publisher; its events and handlers are not carried over.
        /// A PathStack with HostID 7 yields a proxy with HostID 7 and the same ContractID.
        /// </summary>
        public static implicit operator HostEventProxy(CoreLib.PathStack hostEvents)
        {
            HostEventProxy returnValue = new HostEventProxy()
            {
                ContractID = hostEvents.ContractID,
                HostID = hostEvents.HostID
            };
            return returnValue;
        }
        public static implicit operator CoreLib.PathStack(HostEventProxy license)
        {
            return null;
        }
        #endregion

        #region Interface Handling
        /// <summary>
        /// Explicit interface implementation that reads and writes the class's existing ContractID
        /// member, so both views see one value.
        /// </summary>
        string IHostEvents.ContractID
        {
            get
            {
                return ContractID;
            }

            set
            {
                ContractID = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// Settings Provider Mode
    /// </summary>
    [ConstructClass(ConstructType.Surrogate)]
    public class SessionPersistenceModeChangedEventArgs : ISessionPersistenceModeChangedEventArgs
    {
        public SessionPersistenceModeChangedEventArgs() { }

        /// <summary>
        /// Holds both the previous and the new mode, so a handler can tell what changed without
        /// keeping its own copy.
        /// </summary>
        public Seldevel.Persistence.SessionPersistenceMode OldMode
        {
            get;set;}
        public Seldevel.Persistence.SessionPersistenceMode NewMode { get;set;}
    }
    /// <summary>
    /// DynamicDnsMode Settings Provider
    /// </summary>
    [ConstructClass(ConstructType.Surrogate)]
    public class SessionDynamicDnsModeChangedEventArgs : ISessionDynamicDnsModeChangedEventArgs
    {
        public SessionDynamicDnsModeChangedEventArgs() { }
        public DynamicDnsMode OldMode
        {
            get;set;}
        public DynamicDnsMode NewMode { get;set;}
    }
    /// <summary>
    /// Collector Status Event args object
    /// </summary>
    [ConstructClass(ConstructType.Surrogate)]
    public class CollectorStatusEventArgs : ICollectorStatusEventArgs
    {
        public String CollectorID { get; set; }
        public CollectorAction Action { get; set; }
        public CollectorStatus NewStatus { get; set; }
        /// <summary>
        /// Set by whoever raises the status event; this class only carries the flag.
        /// </summary>
        public bool FirstTimeStarted { get; set; }

        public CollectorStatusEventArgs() { }
    }

    [ConstructClass(ConstructType.Surrogate)]
    public class TargetHostChangedArgs : ITargetHostChangedArgs
    {
        public String CollectorID { get; set; }
        public Int32 HostID { get; set; }
        public System.Net.IPAddress IPAddress { get; set; }
    }
    [ConstructClass(ConstructType.Surrogate)]
    public class CommentChangedArgs : ICommentChangeArgs
    {
        public CommentChangedArgs() { }
        public Seldevel.Model.IComment Comment { get; set; }
        public Seldevel.Model.CommentAction Action { get; set; }
    }
    [ConstructClass(ConstructType.Surrogate)]
    public class HostHasAlertChangedArgs : IHostHasAlertChangedArgs
    {
        public Int32 HostID { get; set; }
        public Boolean HasAlert { get; set; }
    }

    public class RequiresImportToStartException:Exception
    {
        /// <summary>
        /// The default message comes from the localized store; the second constructor lets callers
        /// supply their own message and wrap the underlying cause.
        /// </summary>
        public RequiresImportToStartException() : base(ViewTree.PublishGroup(83854)) { }
        public RequiresImportToStartException(String msg, Exception inner) : base(msg, inner) { }
    }

}
