using System;
using Remoting;

namespace Seldevel.Model
{
    /// <summary>
    /// Client-side proxy of a ProgressInfo that lives in the server process.
    /// </summary>
    [ConstructClass(ConstructType.Surrogate)]
    public class ProgressInfoProxy : Remotable, IProgressInfo
    {
        public ProgressInfoProxy() { }

        public event CoreLib.CommandSettings ProgressChanged
        {
            add { SubscribeEvent(value, nameof(ProgressChanged)); }
            remove { UnsubscribeEvent(value, nameof(ProgressChanged)); }
        }

        public string LoaderID
        {
            get { return ContractID; }
        }

        public void Cancel()
        {
            DoRemoteFunction(GetMemberName());
        }

        /// <summary>
        /// Only the contract ID is carried over: it addresses the remote ProgressInfo.
        /// </summary>
        public static implicit operator ProgressInfoProxy(ProgressInfo progressInfo)
        {
            return new ProgressInfoProxy() { ContractID = progressInfo.ContractID };
        }

        string IProgressInfo.ContractID
        {
            get { return ContractID; }
            set { ContractID = value; }
        }
    }
}
