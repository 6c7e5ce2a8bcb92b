/*
 * Interface over alert configuration: it accepts component bundles, host mask and session host
 * bindings, and alert, condition and action configs, takes five string-keyed calls, returns the
 * config collections, and records and lists AlertLogEntry items.
 */
using System.Collections.Generic;
using Seldevel.Controller;
using MagHubClient;
using Seldevel.Alerts;
using Seldevel.Model;

namespace CoreLib
{
    public interface PluginType
    {
        void PublishGroup(AlertComponentConfigBundle colorInstance);
        void QuoteDrive(HostMaskAlertBinding colorInstance);
        void NavigateControl(SessionHostAlertBinding colorInstance);
        void AllocateFile(AlertConfig colorInstance);
        void FindXmlFile(AlertConditionConfig colorInstance);
        void DisableDatabase(AlertActionConfig colorInstance);
        /// <summary>
        /// UncheckPane through CloseComponent each take one string and return nothing.
        /// </summary>
        void UncheckPane(string colorInstance);
        void QuoteBookmark(string colorInstance);
        void UnregisterPlugin(string colorInstance);
        void FindAssistant(string colorInstance);
        void CloseComponent(string colorInstance);
        AlertConfigCollections ClearMenuItem();
        /// <summary>
        /// Pairs an AlertLogEntry with an int; IncreasePlugin hands the entries back as an
        /// IEnumerable.
        /// </summary>
        void SearchBookmark(AlertLogEntry colorInstance, int nextAddress);
        IEnumerable<AlertLogEntry> IncreasePlugin();
    }
}
