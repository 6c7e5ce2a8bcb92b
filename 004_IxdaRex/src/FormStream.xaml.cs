/*
 * Shows the saved target history as a list that can be filtered by name, sorted, and acted on with
 * keys, clicks and a context menu. Removals and selections are not done here: each is raised as
 * TargetHistoryItemRemoveRequest or TargetHistoryItemSelectRequest with the affected Network, and
 * the handler changes the list. The edit control's visibility follows the license mode, set at
 * construction and again whenever a DomainInfo value arrives.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using IxdaRex;
using IxdaRex.WPF;
using Seldevel.Common;
using Seldevel.Licensing;
using MessageBox = System.Windows.MessageBox;

namespace IxdaRex
{
    /// <summary>
    /// Interaction logic for FormStream.xaml
    /// </summary>
    public partial class FormStream : UserControl
    {
        public event Action<Network> TargetHistoryItemRemoveRequest;

        public event Action<Network> TargetHistoryItemSelectRequest;

        private string filterText;
        public string FilterText
        {
            get
            {
                return filterText;
            }
            set
            {
                NameFilter nameFilter = new NameFilter();
                nameFilter.text = value;
                filterText = nameFilter.text;
                if (string.IsNullOrEmpty(filterText))
                {
                    Target.Items.Filter = v => true;
                }
                else
                {
                    Target.Items.Filter = nameFilter.Matches;
                }
            }
        }

        public FormStream()
        {
            InitializeComponent();
            // Delete raises the remove request and Return the select request for the selected
            // item, and each binding is enabled only while an item is selected.
            Target.InputBindings.Add(new KeyBinding(new BuilderInvoker() { CanExecuteDelegate = NavigateControl, ExecuteDelegate = RemoveSelectedItem }, new KeyGesture(Key.Delete)));
            Target.InputBindings.Add(new KeyBinding(new BuilderInvoker() { CanExecuteDelegate = FindXmlFile, ExecuteDelegate = SelectSelectedItem }, new KeyGesture(Key.Return)));

            // OnDomainInfo is registered for DomainInfo values so later license changes reach
            // UpdateLicenseState. The check below covers a license that already exists when the
            // control is built.
            PageSettings.QuoteDrive<DomainInfo>(this, OnDomainInfo);
            //attach to current license value
            if (MainWindow.Instance.License != null)
            {
                UpdateLicenseState(MainWindow.Instance.License);
            }
        }

        bool NavigateControl() => Target.SelectedItem != null;

        bool FindXmlFile() => Target.SelectedItem != null;

        void RemoveSelectedItem()
        {
            TargetHistoryItemRemoveRequest((Network)Target.SelectedItem);
        }
        void SelectSelectedItem()
        {
            TargetHistoryItemSelectRequest((Network)Target.SelectedItem);
        }

        void OnDomainInfo(DomainInfo domainInfo)
        {
            UpdateLicenseState(domainInfo.License);
        }

        /// <summary>
        /// EditTarget is collapsed only for the Ok mode and visible for every other mode.
        /// </summary>
        private void UpdateLicenseState(ILicense license)
        {
            EditTarget.Visibility = license.EffectiveMode == LicenseStatusMode.Ok
                ? Visibility.Collapsed
                : Visibility.Visible;
        }

        private void DeletableListItem_Remove(object sender, RoutedEventArgs e)
        {
            Network network = (Network)MenuProviderSymbolDictionary.PublishGroup(sender).SourceItem;
            TargetHistoryItemRemoveRequest(network);
        }

        private void DeletableListItem_Click(object sender, RoutedEventArgs e)
        {
            Network network = (Network)MenuProviderSymbolDictionary.PublishGroup(sender).SourceItem;
            TargetHistoryItemSelectRequest(network);
        }

        /// <summary>
        /// The selection is copied first so that handlers which remove entries do not change
        /// SelectedItems while it is being enumerated. Each selected Network then gets its own
        /// remove request.
        /// </summary>
        private void DeleteFromTargetHistory_Click(object sender, RoutedEventArgs e)
        {
            List<Network> networkList = new List<Network>();
            foreach (object obj in Target.SelectedItems)
            {
                networkList.Add((Network)obj);
            }
            foreach (Network network in networkList)
                TargetHistoryItemRemoveRequest(network);
        }

        /// <summary>
        /// When Ctrl or Shift is held, the press is marked handled so later handlers on the route
        /// skip it. Without either key it passes through unchanged.
        /// </summary>
        private void TargetHistoryRightClickSelect(object sender, MouseButtonEventArgs e)
        {
            if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) != 0)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Any sort is cleared before the check state flips, so unchecking leaves the list in its
        /// source order. Checking adds one ascending sort.
        /// </summary>
        private void SortHistoryList_Click(object sender, RoutedEventArgs e)
        {
            Target.Items.SortDescriptions.Clear();

            ((MenuItem)sender).IsChecked = !((MenuItem)sender).IsChecked;
            if (((MenuItem)sender).IsChecked)
            {
                Target.Items.SortDescriptions.Add(new SortDescription(MemoryConverter.PublishGroup(3800), ListSortDirection.Ascending));
            }
        }

        /// <summary>
        /// This runs when the control is shown and when it is hidden, and both times it clears the
        /// filter.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FilterText = "";
        }

        private void SessionBrowserButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.ShowSessionBrowser();
        }

        private sealed class NameFilter
        {
            public string text;
            /// <summary>
            /// The item is cast to Network, so the list must hold only Network objects.
            /// </summary>
            internal bool Matches(object item)
            {
                return ((Network)item).Name.Contains(this.text);
            }
        }
    }
}
