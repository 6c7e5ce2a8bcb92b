/*
 * Wraps a client sentinel record as a combo box entry with change-notifying display text and a
 * purpose that decides whether the entry can be deleted. Only DisplayText raises PropertyChanged;
 * setting Purpose recomputes Deletable but sends no notification.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Seldevel.Controller;

namespace IxdaRex.WPF
{
    public class ComboBoxSentinelItem : INotifyPropertyChanged
    {
        [SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
        public ClientSentinelInfo SentinelInfo { get; set; }

        private string _displayText;
        public string DisplayText
        {
            get { return _displayText; }
            set
            {
                // Assigning the same text again raises no event, so bound views are not refreshed
                // needlessly.
                if (_displayText != value)
                {
                    _displayText = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayText)));
                }
            }
        }

        private ComboBoxItemPurpose _enumProperty;
        public ComboBoxItemPurpose Purpose
        {
            get { return _enumProperty; }
            set
            {
                // Only Sentinel yields true; LocalMachine or AddANewSentinel gives false. A direct
                // write to Deletable holds until Purpose is set again.
                Deletable = value != ComboBoxItemPurpose.LocalMachine &&
                            value != ComboBoxItemPurpose.AddANewSentinel;
                _enumProperty = value;
            }
        }

        public bool Deletable { get; set; }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        public enum ComboBoxItemPurpose
        {
            LocalMachine,
            Sentinel,
            AddANewSentinel
        }
    }
}
