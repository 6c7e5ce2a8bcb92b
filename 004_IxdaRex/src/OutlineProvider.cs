/*
 * Builds an alert log view model asynchronously. NavigateControl is the only public way to create
 * one: it runs the private constructor, then awaits a background task. That task reads every alert
 * log entry from the alert system, resolves each entry's session to a collector through the ping
 * server, and adds one model per entry labeled with the collector's target host display name. The
 * returned task resolves to the same instance once loading ends. CancelCommand closes
 * ClosableParent.
 */
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using CoreLib;
using IxdaRex.WPF.Alerts;
using Seldevel.Alerts;
using AlertLogEntryModel = IxdaRex.WPF.Alerts.AlertLogEntryModel;
using Seldevel.Controller;

namespace IxdaRex
{
    public class OutlineProvider : IAlertLogViewModel
    {
        IList<AlertLogEntryModel> _LogEntries = new List<AlertLogEntryModel>();

        public IEnumerable<AlertLogEntryModel> LogEntries { get { return _LogEntries; } }

        public IClosable ClosableParent { get; set; }

        private readonly ICommand _OnCancel;
        public ICommand CancelCommand { get { return _OnCancel; } }

        public event FileConverter PublishGroup;

        private OutlineProvider()
        {
            _OnCancel = new RelayCommand(FindXmlFile);
        }

        private async Task<OutlineProvider> QuoteDrive(IAlertSystem alertSystem, IPingServer pingServer)
        {
            var logEntries = await this.AllocateFile(alertSystem, pingServer);
            return this;
        }

        public static Task<OutlineProvider> NavigateControl(IAlertSystem alertSystem, IPingServer pingServer)
        {
            var dlg = new OutlineProvider();
            return dlg.QuoteDrive(alertSystem, pingServer);
        }

        private Task<IList<AlertLogEntryModel>> AllocateFile(IAlertSystem alertSystem, IPingServer pingServer)
        {
            return Task.Run(() =>
            {
                var entries = alertSystem.GetAlertLogEntries();
                // Caches the collector per session ID so the ping server is queried once per
                // distinct session; for example, five entries from two sessions cause two lookups.
                var deferredCollectors = new Dictionary<string, ICollector>();

                foreach(var entry in entries)
                {
                    ICollector collector;
                    if(deferredCollectors.ContainsKey(entry.SessionID))
                    {
                        collector = deferredCollectors[entry.SessionID];
                    }
                    else
                    {
                        string collectorId = pingServer.GetCollectorIDBySessionID(entry.SessionID);
                        collector = pingServer.GetCollectorByID(collectorId);
                        // When no collector exists for the session yet, the session is loaded and
                        // the collector for the returned ID is looked up.
                        if(collector is null)
                        {
                            string newCollectorId = pingServer.LoadSession(entry.SessionID);
                            collector = pingServer.GetCollectorByID(newCollectorId);
                        }
                        deferredCollectors.Add(entry.SessionID, collector);
                    }

                    var logEntryModel = new AlertLogEntryModel(entry, collector.TargetHost.FullDisplayName);
                    // Entries are added to the shared list on a thread-pool thread; the list is
                    // complete only once the task returned by NavigateControl finishes.
                    _LogEntries.Add(logEntryModel);
                }

                return _LogEntries;
            });
        }

        /// <summary>
        /// ClosableParent must be set before CancelCommand runs.
        /// </summary>
        private void FindXmlFile() => ClosableParent.Close();
    }
}
