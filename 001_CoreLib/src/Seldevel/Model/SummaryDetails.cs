using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Remoting;

namespace Seldevel.Model
{
    /// <summary>
    /// A summary's details without its events; each change raises PropertyChanged.
    /// </summary>
    [ConstructClass(ConstructType.InaccessibleStandard)]
    public class SummaryDetails : ISummaryDetails
    {
        private bool isAllTargets;
        private string uniqueID;
        private string name;
        private int dbID;
        private string configurationID;
        private List<ISummaryItem> hosts;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsAllTargets { get => isAllTargets; set => Set(ref isAllTargets, value); }
        public string UniqueID { get => uniqueID; set => Set(ref uniqueID, value); }
        public string Name { get => name; set => Set(ref name, value); }
        public int DbID { get => dbID; set => Set(ref dbID, value); }
        public string ConfigurationID { get => configurationID; set => Set(ref configurationID, value); }
        public List<ISummaryItem> Hosts { get => hosts; set => Set(ref hosts, value); }

        /// <summary>
        /// The summary of all targets can't be deleted.
        /// </summary>
        public bool Deletable => !IsAllTargets;

        private void Set<T>(ref T field, T value, [CallerMemberName] string property = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
