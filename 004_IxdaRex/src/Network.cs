/*
 * Displays the target history as Network items rebuilt from the string list
 * ServerInvoker.EphemeralSettings.TargetHistory. Each edit changes that string list first and
 * saves it through the settings' QuoteDrive. Afterwards the collection is either rebuilt or loses
 * the one item directly. In design mode, three placeholder items are shown instead and the
 * settings are not read.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using CoreLib;
using IxdaRex.WPF;
using IxdaRex;


namespace IxdaRex
{
    public class Network
    {
        private string name;

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }
    }

    public class CommandList : System.Collections.ObjectModel.ObservableCollection<Network>
    {
        public CommandList()
        {
            if (System.ComponentModel.LicenseManager.UsageMode == System.ComponentModel.LicenseUsageMode.Designtime)
            {
                this.Add(new Network { Name = MemoryConverter.PublishGroup(14658) });
                this.Add(new Network { Name = MemoryConverter.PublishGroup(14679) });
                this.Add(new Network { Name = MemoryConverter.PublishGroup(14702) });
            }
            else
            {
                PublishGroup();
            }
        }

        public void PublishGroup()
        {
            // Dispatcher.Invoke runs this method on the main window's thread and waits for it. The
            // return then stops a second rebuild on the calling thread.
            if (!MainWindow.Instance.Dispatcher.CheckAccess())
            {
                MainWindow.Instance.Dispatcher.Invoke(new Action(PublishGroup));
                return;
            }
            // Clearing before re-adding keeps the displayed order identical to the history and
            // prevents duplicates when this is called again.
            this.Clear();
            foreach (string item in ServerInvoker.EphemeralSettings.TargetHistory)
            {
                this.Add(new Network { Name = item });
            }
        }

        public void QuoteDrive(Network network)
        {
            NetworkNameMatcher networkNameMatcher = new NetworkNameMatcher();
            networkNameMatcher.network = network;
            // Network does not override Equals, so this removal matches by reference and needs the
            // exact displayed instance. The history string is matched by name, ignoring case.
            bool uiRemoved = this.Remove(networkNameMatcher.network);

            var th = ServerInvoker.EphemeralSettings.TargetHistory;
            int index = th.FindIndex(networkNameMatcher.Matches);
            // Only the first match is removed, and the settings are saved only when a match was
            // found.
            if (index > -1)
            {
                th.RemoveAt(index);
                ServerInvoker.EphemeralSettings.QuoteDrive();
            }
        }

        /// <summary>
        /// Moves the target to the beginning of the target history list
        /// </summary>
        /// <param name="target"></param>
        public void NavigateControl(string target)
        {
            // The parsed FullUnparsedEnhanced form is what gets compared and stored, not the raw
            // text.
            TargetMatcher targetMatcher = new TargetMatcher();
            targetMatcher.target = PageProvider.Parse(target, false);
            var th = ServerInvoker.EphemeralSettings.TargetHistory;
            //remove existing equal target in target history
            var index = th.FindIndex(targetMatcher.Matches);
            // For example, history [a, B, c] with a target whose form is "b" loses "B" at index 1,
            // and the insert then gives [b, a, c]. Later duplicates stay.
            if (index > -1)
            {
                th.RemoveAt(index);
            }

            //insert or add to beginning of list
            th.Insert(0, targetMatcher.target.FullUnparsedEnhanced);

            //save the changes
            ServerInvoker.EphemeralSettings.QuoteDrive();
            //update the UI items list
            PublishGroup();
        }

        private sealed class NetworkNameMatcher
        {
            public Network network;
            internal bool Matches(string item)
            {
                return item.Equals(this.network.Name, StringComparison.InvariantCultureIgnoreCase);
            }
        }

        private sealed class TargetMatcher
        {
            public PageProvider target;
            internal bool Matches(string item)
            {
                return item.Equals(this.target.FullUnparsedEnhanced, StringComparison.InvariantCultureIgnoreCase);
            }
        }
    }
}
