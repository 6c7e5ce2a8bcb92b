using Newtonsoft.Json.Linq;
using Remoting;
using System.Net.NetworkInformation;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.PacketGenerator;
using Seldevel.Settings;
using static Seldevel.Common.LocalizationStore;

namespace CoreLib
{
    /// <summary>
    /// Host Event publisher
    /// </summary>
    [HasSurrogateType(typeof(Seldevel.Controller.HostEventProxy))]
    public class PathStack
                    : RemotableService, Seldevel.Controller.IHostEvents
    {
        #region Keep Project Compiling

        /// <summary>
        /// Raised on each response resolution.
        /// </summary>
        public event AspectConverter TraceHop;
        /// <summary>
        /// HostNameChanged Event handler.
        /// </summary>
        public event DiskFactory HostNameChanged;
        #endregion

        #region Construction

        /// <summary>
        /// The base service is given a fixed service name and false; the host ID is assigned only
        /// after the base constructor has run.
        /// </summary>
        public PathStack(
            int hostID,
            IServerTransport nextAddress)
         : base(nextAddress, ViewTree.PublishGroup(83814),
                false)
        {
            HostID = hostID;
        }
        #endregion

        #region IHostEvents members

        int _hostID;
        /// <summary>
        /// Represents the Collector's Host ID
        /// (The Host Instance that represents the outbound host used by this Collector)
        /// </summary>
        public int HostID
        {
            get
            {
                return _hostID;
            }

            set
            {
                _hostID = value;
            }
        }

        /// <summary>
        /// Explicit implementation that forwards to the ContractID inherited from the base service,
        /// so the interface and the service share one value.
        /// </summary>
        string Seldevel.Controller.IHostEvents.ContractID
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

        /// <summary>
        /// Re-publishes the TraceHop event
        /// </summary>
        /// <param name="args"></param>
        public void NavigateControl(ITraceEventArgs args)
        {
            if (TraceHop != null)
            {
                TraceHop(args);
            }

        }

        /// <summary>
        /// Re-publishes the HostNameChanged event
        /// </summary>
        /// <param name="args"></param>
        public void AllocateFile(IHostNameResolutionArgs args)
        {
            if (HostNameChanged != null)
            {
                HostNameChanged(args);
            }
        }

    }
}
