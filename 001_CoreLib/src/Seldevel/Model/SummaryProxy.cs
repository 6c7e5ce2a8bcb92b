using System;
using System.Collections.Generic;

namespace Seldevel.Model
{
    /// <summary>
    /// Represents a type with any number of hosts, a binding type in graphical clients, used to propagate collector or host events to graphical clients.
    /// </summary>
    [Remoting.ConstructClass(Remoting.ConstructType.TransparentProxy)]
    public class SummaryProxy: Remoting.Remotable, ISummary, IDisposable
    {
        /// <summary>
        /// Whether or not this summary includes the default universe of targets and not restricted based on Login or other criteria.
        /// </summary>
        public bool IsAllTargets
        {
            // The list is created with the field, so Hosts is empty rather than null until it is
            // replaced. The setter can still assign null.
            get { return m_bAllTargets; }
            set { m_bAllTargets = value; }
        }

        /// <summary>
        /// List of unique identifiers to record hosts set.
        /// </summary>
        List<ISummaryItem> m_lstHosts = new List<ISummaryItem>();

        /// <summary>
        /// List of unique identifiers to record hosts set.
        /// </summary>
        public List<ISummaryItem> Hosts
        {
            get { return m_lstHosts; }
            set { m_lstHosts = value; }
        }

        bool m_bAllTargets;
        string m_strGuid;

        /// <summary>
        /// Unique referenced when recording host configurations to database.
        /// </summary>
        public string UniqueID
        {
            get { return m_strGuid; }
            set { m_strGuid = value; }
        }

        public SummaryProxy()
        {

        }

        /// <summary>
        /// Adds a host to this summary.
        /// </summary>
        /// <param name="collectorID">Unique ID of collector that returned trace for host <paramref name="hostID"/>.</param>
        /// <param name="hostID">Unique ID of host collector returned route to in trace.</param>
        public void AddHost(string collectorID, int hostID)
        {
            this.DoRemoteFunction(this.GetMemberName(),new object[]{collectorID, hostID});
        }

        /// <summary>
        /// Removes a previously added host from this summary.
        /// </summary>
        /// <param name="collectorID">Unique ID of collector that was traciing to host <paramref name="hostID"/>.</param>
        /// <param name="hostID">Unique ID of host no longer being monitored in this summary.</param>
        public void RemoveHost(string collectorID, int hostID)
        {
            this.DoRemoteFunction(this.GetMemberName(), new object[] { collectorID, hostID });
        }

        public void SearchBookmark()
        {

        }

        /// <summary>
        /// Changes the name of this summary. A SummaryRenamed event is raised if successful.
        /// </summary>
        /// <param name="newName">Unique name of this summary to change to.</param>
        public void SetName(string newName)
        {
            // When the name is unchanged, nothing happens and no remote call is made.
            if(newName!=this.m_strName)
            {
                // The local name is updated before the remote call, so it changes even when no
                // Transport is attached.
                this.m_strName = newName;

                // Without a Transport the rename stays local only and is not forwarded.
                if(this.Transport != null)
                {
                    this.DoRemoteFunction(this.GetMemberName(), new object[] {newName});
                }
            }
        }

        /// <summary>
        /// Sets the configuration of the summary's traces, here and on the server.
        /// </summary>
        public void SetConfigID(string configID)
        {
            this.m_strCmx = configID;
            this.DoRemoteFunction(this.GetMemberName(), new object[] { configID });
        }

        public System.Threading.Tasks.Task SetConfigIDAsync(string configID)
        {
            this.m_strCmx = configID;
            return this.DoRemoteFunctionAsync(this.GetMemberName(), new object[] { configID });
        }

        /// <summary>
        /// Removes all references to hosts currently stored in this summary.
        /// </summary>
        public void RemoveAllHostsFromSession(string sessionID)
        {
            // Nothing here clears the local Hosts list; only the remote call is made.
            this.DoRemoteFunction(this.GetMemberName(), new object[] { sessionID });
        }

        /// <summary>
        /// Verifies whether or not to start notifer aggregation for host
        /// events and responding to host events via callback methods
        /// named for data columns in the database that are determined
        /// to be self-sufficient for summary reporting.
        /// </summary>
        /// <returns>Whether or not monitor for each member host should be ignited to record host status in full via events at the current time.</returns>
        public bool AnyRequireEntireDataAggregation()
        {
            return this.DoRemoteFunction<bool>(this.GetMemberName(), new object[] { });
        }

        string m_strName;

        /// <summary>
        /// Display name for this summary.
        /// </summary>
        public string Name
        {
            get { return m_strName; }
            // Assigning Name goes through SetName, so it can trigger a remote call. Code that must
            // not call out writes m_strName directly.
            set { this.SetName(value); }
        }

        int m_iDbID;

        /// <summary>
        /// Table identity for this summary's name from the database.
        /// </summary>
        public int DbID
        {
            get { return m_iDbID; }
            set { m_iDbID = value; }
        }

        string m_strCmx;

        /// <summary>
        /// Configuration within unique identifier.
        /// </summary>
        public string ConfigurationID
        {
            get { return m_strCmx; }
            set { m_strCmx = value; }
        }

        /// <summary>
        /// Fires when the target host of a host in this summary changes.
        /// </summary>
        public event CoreLib.ProjectInvoker TargetHostChanged
        {
            add
            {
                // Each event is tied to a fixed numeric key. Add and remove must pass the same
                // key, and no two events may share one, or handlers would be attached to the wrong
                // event.
                this.SubscribeEvent(value, 73909);
            }
            remove
            {
                this.UnsubscribeEvent(value, 73909);
            }
        }

        /// <summary>
        /// Fires when the configuration of a collector changes.
        /// </summary>
        public event CoreLib.DatabaseToken CollectorConfigurationChanged
        {
            add
            {
                this.SubscribeEvent(value, 73944);
            }
            remove
            {
                this.UnsubscribeEvent(value, 73944);
            }
        }

        /// <summary>
        /// Fires when the trace interval of a collector changes.
        /// </summary>
        public event CoreLib.StreamDesigner CollectorTraceIntervalChanged
        {
            add
            {
                this.SubscribeEvent(value, 74003);
            }
            remove
            {
                this.UnsubscribeEvent(value, 74003);
            }
        }

        /// <summary>
        /// Fires when the status of a collector changes.
        /// </summary>
        public event CoreLib.EmulatorProvider CollectorStatusChanged
        {
            add
            {
                this.SubscribeEvent(value, 74062);
            }
            remove
            {
                this.UnsubscribeEvent(value, 74062);
            }
        }

        /// <summary>
        /// Fires when a host in this summary begins tracing hop details.
        /// </summary>
        public event CoreLib.AspectConverter TraceHopEvent
        {
            add
            {
                this.SubscribeEvent(value, 74130);
            }
            remove
            {
                this.UnsubscribeEvent(value, 74130);
            }
        }

        /// <summary>
        /// Fires when any host in this summary has had the IP address resolved to a host name or if it can't have its successfully resolved host name served up.
        /// </summary>
        public event CoreLib.DiskFactory HostNameResolved
        {
            add
            {
                this.SubscribeEvent(value, 74157);
            }
            remove
            {
                this.UnsubscribeEvent(value, 74157);
            }
        }

        /// <summary>
        /// Fires when AnyRequireEntireDataAggregation is called to return false and one or more hosts is removed from this summary.
        /// </summary>
        public event CoreLib.ClientEventArgs SummaryChanged
        {
            add
            {
                this.SubscribeEvent(value, 74190);
            }
            remove
            {
                this.UnsubscribeEvent(value, 74190);
            }
        }
        
        /// <summary>
        /// Fires when SetName successfully changes the name of this summary.
        /// </summary>
        public event CoreLib.DockingPaneConverter SummaryRenamed
        {
            add
            {
                this.SubscribeEvent(value, 74219);
            }
            remove
            {
                this.UnsubscribeEvent(value, 74219);
            }
        }

        public static implicit operator SummaryProxy(CoreLib.AddinType summary)
        {
            // The name is copied into m_strName directly, because going through Name would call
            // SetName and could make a remote call while the object is still being built.
            return new SummaryProxy()
            {
                ContractID = ((Remoting.RemotableBase)summary).ContractID,
                IsAllTargets = summary.IsAllTargets,
                Hosts = new List<ISummaryItem>((IEnumerable<ISummaryItem>)summary.Hosts),
                m_strName = summary.Name,
                UniqueID = summary.UniqueID,
                DbID = summary.DbID,
                ConfigurationID = summary.ConfigurationID
            };
        }

        public static implicit operator CoreLib.AddinType(SummaryProxy summary)
        {
            return null;
        }

        string ISummary.ContractID
        {
            // The explicit interface member reads and writes the base ContractID, so both names
            // refer to the same value.
            get { return base.ContractID; }
            set { base.ContractID = value; }
        }

        // The event names are entries of the hidden string table.
        void SubscribeEvent(Delegate handler, int name) => SubscribeEvent(handler, CoreLib.RemotableProxyCore.PublishGroup(name));
        void UnsubscribeEvent(Delegate handler, int name) => UnsubscribeEvent(handler, CoreLib.RemotableProxyCore.PublishGroup(name));
    }
}
