/*
 * Wraps a session snapshot for binding. Most properties read straight through to the snapshot, and
 * SampleCount is turned into display text. DynDnsEnabled and SetSampleCount write into the shared
 * snapshot and raise PropertyChanged; the other properties give no change notification.
 */
using System;
using System.Numerics;
using System.ComponentModel;
using System.Net;
using Seldevel.Persistence;
using Seldevel.Controller;

namespace IxdaRex.WPF.SessionManagement
{
    public class SessionModel : INotifyPropertyChanged
    {
        public event Action<ISessionSnapshot> DnsModeChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public int AdHocLoadCycles => _actualData.AdHocLoadCycles;
        public string TargetName => _actualData.TargetName;
        public string DisplayDate => _actualData.DisplayDate;
        public string DisplayName => _actualData.DisplayName;
        public DateTime EndTime => _actualData.EndTime;
        public SessionPersistenceMode PersistenceMode => _actualData.PersistenceMode;
        public string SessionID => _actualData.SessionID;
        public DateTime StartTime => _actualData.StartTime;
        public string TargetDescription => _actualData.TargetDescription;
        public string OriginalTarget => _actualData.OriginalTarget;
        public IPAddress TargetIP => _actualData.TargetIP;
        public string sentinelID => _actualData.SentinelID;

        public string SampleCount
        {
            get
            {
                // The values -2 and -1 are markers shown as fixed labels. Any other count is
                // rounded to the nearest ten: 47 becomes 4.7, then 5, then "> 50". Math.Round
                // rounds halves to even by default, so 45 gives "> 40".
                if (_actualData.SampleCount == -2L)
                {
                    return "Virtual Hop";
                }
                else if (_actualData.SampleCount == -1L)
                {
                    return "Number of Targets";
                }
                else
                {
                    return $"> {(int)Math.Round(_actualData.SampleCount / 10.0) * 10}";
                }
            }
        }
        public SessionState State => _actualData.State;
        public string DynDnsStatus => CoreLib.PluginTree.QuoteDrive(_actualData);
        public bool DynDnsAvailable => CoreLib.PluginTree.PublishGroup(_actualData);
        public bool DynDnsEnabled
        {
            // Only Auto reads as true; any other mode reads as false, and setting false always
            // writes Off.
            get => _actualData.DynamicDnsMode == DynamicDnsMode.Auto;
            set
            {
                var newMode = value ? DynamicDnsMode.Auto : DynamicDnsMode.Off;
                // Events fire only on a real change: first DnsModeChanged with the snapshot, then
                // PropertyChanged.
                if (_actualData.DynamicDnsMode != newMode)
                {
                    _actualData.DynamicDnsMode = newMode;
                    DnsModeChanged?.Invoke(_actualData);
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DynDnsEnabled)));
                }
            }
        }
        /// <summary>
        /// Held on this model, not in the snapshot, and raises no change notification.
        /// </summary>
        public string SentinelName { get; set; }
        public BigInteger SortableIP => Utils.ConfigTypeSymbolDictionary.NavigateControl(_actualData.TargetIP);

        private readonly ISessionSnapshot _actualData;
        public SessionModel(ISessionSnapshot actualData)
        {
            _actualData = actualData;
        }

        public void SetSampleCount(long newCount)
        {
            // Writes straight into the snapshot, so every holder of that snapshot sees the new
            // count; bindings then read the SampleCount text again.
            _actualData.SampleCount = newCount;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SampleCount)));
        }
    }
}
