/*
 * Builds a per-category preview of imported legacy settings and starts migration for the
 * categories the user leaves selected. The constructor looks up each kind of legacy section in the
 * imported ClientSet objects. For each kind found, it creates a GroupType, fills it through
 * NavigationTest according to each item's ConnectionContext level and Ignored flag, and appends it
 * to MigrationItems. On import, the chosen groups become MigrationOption values that are passed
 * with the same objects to QueueCollection.NavigateControl. A BuilderManager window tracks that
 * task, and a RegistryLoader window then shows its result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Navigation;
using IxdaRex.WPF.LegacyMigrations;
using LegacyAlertSettings = IxdaRex.WPF.LegacyMigrations.LegacyAlertSettings;
using LegacySettingsPocos = IxdaRex.WPF.LegacyMigrations.LegacySettingsPocos;

namespace IxdaRex
{
    /// <summary>
    /// Interaction logic for SelectionQueue.xaml
    /// </summary>
    public partial class SelectionQueue : Window
    {
        /// <summary>
        /// Holds the groups in the order AddEntities appended them, so only categories for which
        /// data was found ever get an entry.
        /// </summary>
        private ObservableCollection<GroupType> migrationItems = new ObservableCollection<GroupType>();
        /// <summary>
        /// Each group field stays null unless the constructor found data for its category;
        /// buttonImport_Click reads them to build the option list, and null fields count as not
        /// selected.
        /// </summary>
        private GroupType email;
        private GroupType server;
        private GroupType general;
        private GroupType namedConfigs;
        private GroupType alerts;
        private GroupType workspace;
        private GroupType uncollectible;
        private GroupType unknown;
        private GroupType targetHistory;
        /// <summary>
        /// Kept so the import and feedback handlers can hand the same imported objects on.
        /// </summary>
        private IEnumerable<ClientSet> importObjects;

        public SelectionQueue(IEnumerable<ClientSet> importObjects)
        {
            this.importObjects = importObjects;
            InitializeComponent();

            //email
            LegacySettingsPocos.EMail emailWrapper = importObjects.PublishGroup<LegacySettingsPocos.EMail>();
            // Email is listed only when a section of that type is returned; its entries show
            // unsupported and informational items, not each supported item.
            if (emailWrapper != null)
            {
                email = new GroupType() { MigrationCaption = "Email (SMTP) settings" };
                email.AddAvailable("Migrate these settings", ControlOptions.colorInstance);
                // Passing NotSupported and Informational adds an unavailable line for each
                // non-ignored unsupported item and an info line for each informational item.
                NavigationTest(emailWrapper, email, ConnectionContext.NotSupported, ConnectionContext.Informational);

                AddEntities(email);
            }

            //web server
            LegacySettingsPocos.HTTPServer serverWrapper = importObjects.PublishGroup<LegacySettingsPocos.HTTPServer>();
            if (serverWrapper != null)
            {
                server = new GroupType() { MigrationCaption = "Web server settings" };
                server.AddAvailable("Migrate these settings", ControlOptions.colorInstance);
                NavigationTest(serverWrapper, server, ConnectionContext.NotSupported, ConnectionContext.Informational);

                AddEntities(server);
            }

            //general
            LegacySettingsPocos.Graph graphWrapper = importObjects.PublishGroup<LegacySettingsPocos.Graph>();
            LegacySettingsPocos.Internet internetWrapper = importObjects.PublishGroup<LegacySettingsPocos.Internet>();
            LegacySettingsPocos.Position positionWrapper = importObjects.PublishGroup<LegacySettingsPocos.Position>();
            LegacySettingsPocos.Samples samplesWrapper = importObjects.PublishGroup<LegacySettingsPocos.Samples>();
            LegacySettingsPocos.Summary summaryWrapper = importObjects.PublishGroup<LegacySettingsPocos.Summary>();

            // Null lookups are dropped so a missing section neither adds to the count nor gets
            // entries.
            IEnumerable<ClientSet> exists = new ClientSet[] { graphWrapper, internetWrapper, positionWrapper, samplesWrapper, summaryWrapper }
                .Where(i => i != null);

            // Counts non-ignored Supported or SupportedWithDefault items over all general
            // sections; for example, two supported items in Graph plus one SupportedWithDefault
            // item in Internet give 3, and an ignored item adds nothing.
            int newerCount = exists.Sum(i => i.PublishGroup.Count(j => (j.Level == ConnectionContext.Supported || j.Level == ConnectionContext.SupportedWithDefault) && !j.Ignored));

            if (exists.Any())
            {
                // The General group is created only when something can be carried over or warned
                // about: a count above zero, or any section with a non-ignored
                // SupportedWithDefault or NotSupported item; sections holding only informational
                // items do not create it.
                if (newerCount > 0 || exists.Any(i => AnythingToMigrate(i)))
                {
                    general = new GroupType() { MigrationCaption = "General" };
                    if (newerCount > 0)
                        general.AddAvailable($"{newerCount} options may be set by default on the new version.", ControlOptions.colorInstance);
                    // A General group shown only for warnings cannot be migrated, since there is
                    // nothing counted to carry over.
                    general.CanMigrate = newerCount > 0;

                    foreach (ClientSet temp in exists)
                    {
                        NavigationTest(temp, general, ConnectionContext.NotSupported, ConnectionContext.Informational);
                    }
                    AddEntities(general);
                }
            }

            IEnumerable<LegacySettingsPocos.NamedConfiguration> namedConfigsExist =
                importObjects.OfType<LegacySettingsPocos.NamedConfiguration>();
            if (namedConfigsExist.Any())
            {
                namedConfigs = new GroupType() { MigrationCaption = "Data sets (named configs)" };

                foreach (LegacySettingsPocos.NamedConfiguration temp in namedConfigsExist)
                {
                    // Counts per data set, so each named configuration with supported items gets
                    // its own summary line with its name.
                    int newerCount1 = temp.PublishGroup.Count(i => (i.Level == ConnectionContext.Supported || i.Level == ConnectionContext.SupportedWithDefault) && !i.Ignored);
                    if (newerCount1 > 0)
                        namedConfigs.AddAvailable($"{temp.Name} ({newerCount1} options may be set by default on the new version.)", ControlOptions.colorInstance);

                    // Only Informational is passed here; unsupported items are listed by the loop
                    // below with the data set name, so they are not added twice.
                    NavigationTest(temp, namedConfigs, ConnectionContext.Informational);

                    foreach (MenuItemSet item in temp.PublishGroup.Where(i => i.Level == ConnectionContext.NotSupported && !i.Ignored))
                    {
                        string itemString = $"Data set \"{temp.Name}\": option \"{item.Name}\" was added, and may not be set on the new version";
                        if (!string.IsNullOrEmpty(item.Description))
                        {
                            itemString = itemString + " (Description: " + item.Description + ")";
                        }
                        namedConfigs.AddUnavailable(itemString, item.Link);
                    }
                }

                AddEntities(namedConfigs);
            }

            IEnumerable<LegacyAlertSettings.Alert> alertsExist =
                importObjects.OfType<LegacyAlertSettings.Alert>();
            if (alertsExist.Any())
            {
                importObjects.PublishGroup<LegacySettingsPocos.AlertTargets>();

                IEnumerable<LegacyAlertSettings.AlertWithLatencyCondition> alertWithConditions =
                    alertsExist.OfType<LegacyAlertSettings.AlertWithLatencyCondition>();
                IEnumerable<LegacyAlertSettings.AlertWithUnsupportedCondition> alertWithUnsupportedConditions =
                    alertsExist.OfType<LegacyAlertSettings.AlertWithUnsupportedCondition>();

                // Alerts can be migrated only if at least one latency-condition alert has a
                // supported event; alerts with unrecognized conditions never make this true.
                alerts = new GroupType()
                {
                    MigrationCaption = "Alerts",
                    CanMigrate = alertWithConditions.Any(i => i.Events.OfType<LegacyAlertSettings.EventSupported>().Any())
                };

                // Each alert with an unrecognized condition gets one unavailable line naming the
                // condition, followed by its informational items.
                foreach (LegacyAlertSettings.AlertWithUnsupportedCondition temp in alertWithUnsupportedConditions)
                {
                    string message = $"Alert \"{temp.Name}\" was set to an unrecognized condition, and will not be imported. (Unsupported condition: {temp.ConditionType})";

                    alerts.AddUnavailable(message, ControlOptions.colorInstance);
                    NavigationTest(temp, alerts, ConnectionContext.Informational);
                }

                foreach (LegacyAlertSettings.AlertWithLatencyCondition temp in alertWithConditions)
                {
                    //expand the alert for events and maybe master folders
                    NavigationTest(temp, alerts, ConnectionContext.Informational);

                    IEnumerable<LegacyAlertSettings.EventSupported> alertEvents =
                        temp.Events.OfType<LegacyAlertSettings.EventSupported>();
                    // Only alerts with supported events get a summary node and per-event detail;
                    // the later loops still list their unsupported and not-migrated events.
                    if (alertEvents.Any())
                    {
                        //master alert node
                        string caption = $"Alert \"{temp.Name}\" uses {alertEvents.Count()} supported action events.";
                        // The folder note is added only when the alert has mask associations, and
                        // reports their count.
                        if (temp.GlobalMaskAssociations.Any())
                            caption = caption + $" Alert is associated with {temp.GlobalMaskAssociations.Count} folders that must be manualy linked to the new alert.";

                        alerts.AddAvailable(caption, ControlOptions.colorInstance);

                        foreach (LegacyAlertSettings.EventSupported eventItem in alertEvents)
                        {
                            //individual events
                            NavigationTest(eventItem, alerts, ConnectionContext.Informational);
                            // SupportedWithDefault items are listed here as unavailable along with
                            // unsupported ones, labelled Default, since their old values are not
                            // carried over as they were.
                            foreach (MenuItemSet item in eventItem.PublishGroup.Where(i => (i.Level == ConnectionContext.NotSupported || i.Level == ConnectionContext.SupportedWithDefault) && !i.Ignored))
                            {
                                // For example, a SupportedWithDefault item named Timeout with no
                                // description, on alert A, reads: Default setting for the event
                                // type: "Timeout" - (Alert: A).
                                string itemString = $"{(item.Level == ConnectionContext.SupportedWithDefault ? "Default" : "Unsupported")} setting for {eventItem.EventTypeName}: \"{item.Name}\" - " +
                                                    $"{(string.IsNullOrEmpty(item.Description) ? "" : $"Old description: '{item.Description}'; ")}" +
                                                    $"(Alert: {temp.Name})";

                                alerts.AddUnavailable(itemString, item.Link);
                            }
                        }
                    }

                    //display the unsupported condition events
                    foreach (LegacyAlertSettings.EventUnsupported eventItem in temp.Events.OfType<LegacyAlertSettings.EventUnsupported>())
                    {
                        // Each event with an unsupported behavior shows its informational items
                        // first, then one unavailable line naming the event type and alert.
                        NavigationTest(eventItem, alerts, ConnectionContext.Informational);

                        string itemString = $"Event {eventItem.EventTypeName} uses an unsupported behavior and cannot be migrated. Alert: {temp.Name}";

                        alerts.AddUnavailable(itemString, ControlOptions.colorInstance);
                    }

                    //display the unsupported action events
                    foreach (LegacyAlertSettings.EventNotMigrated eventItem in temp.Events.OfType<LegacyAlertSettings.EventNotMigrated>())
                    {
                        // Not-migrated action events link to the event's own MigrationLink instead
                        // of the shared colour instance.
                        NavigationTest(eventItem, alerts, ConnectionContext.Informational);

                        string itemString = $"Action event {eventItem.EventTypeName} is not migrated. Alert: {temp.Name}";

                        alerts.AddUnavailable(itemString, eventItem.MigrationLink);
                    }
                }

                AddEntities(alerts);
            }

            LegacySettingsPocos.History tracerouteWrapper = importObjects.PublishGroup<LegacySettingsPocos.History>();
            if (tracerouteWrapper != null)
            {
                targetHistory = new GroupType() { MigrationCaption = "Selected IP/Host's and TraceRoute history" };

                NavigationTest(tracerouteWrapper, targetHistory, ConnectionContext.Informational);
                // Shows only the count of history entries, not the entries themselves.
                targetHistory.AddAvailable($"{tracerouteWrapper.Items.Count} IP(s) & Host(s)", ControlOptions.colorInstance);

                AddEntities(targetHistory);
            }

            LegacySettingsPocos.Workspace workspaceWrapper = importObjects.PublishGroup<LegacySettingsPocos.Workspace>();
            if (workspaceWrapper != null)
            {
                // A workspace section that reports nothing to import adds no group at all.
                if (workspaceWrapper.ShouldImportWorkspace())
                {
                    // An unreadable workspace is still listed with its warnings but cannot be
                    // migrated, and its current workspace line is left out.
                    workspace = new GroupType() { MigrationCaption = "Workspace", CanMigrate = workspaceWrapper.UnreadableFormat == false };
                    if(workspaceWrapper.UnreadableFormat == false)
                        workspace.AddAvailable($"Current: {workspaceWrapper.CurrentWorkspace}", ControlOptions.colorInstance);

                    NavigationTest(workspaceWrapper, workspace, ConnectionContext.NotSupported, ConnectionContext.Informational);

                    AddEntities(workspace);
                }
            }

            LegacySettingsPocos.Scripting scriptingWrapper = importObjects.PublishGroup<LegacySettingsPocos.Scripting>();
            if (scriptingWrapper != null)
            {
                // Both flags are false, and buttonImport_Click never checks this group, so it is
                // display only.
                uncollectible = new GroupType() { MigrationCaption = "Uncollectible Addresses (AKA, do not ping list)", CanMigrate = false, ShouldMigrate = false };

                uncollectible.Description.Text = "**Will not be migrated, listed for completeness.** New UI allows you to manage this list directly.";
                uncollectible.AddInfo("Do not ping addresses:", default);

                // Every item is listed, whatever its level or Ignored flag.
                foreach (MenuItemSet item in scriptingWrapper.PublishGroup)
                {
                    uncollectible.AddUnavailable($"Do not ping {item.Name}", ControlOptions.colorInstance);
                }

                NavigationTest(scriptingWrapper, uncollectible, ConnectionContext.Informational);

                AddEntities(uncollectible);
            }

            IEnumerable<LegacySettingsPocos.UnknownSection> unknownExists =
                importObjects.OfType<LegacySettingsPocos.UnknownSection>();
            if (unknownExists.Any())
            {
                // Like the do-not-ping group, this one is display only and is never turned into an
                // import option.
                unknown = new GroupType() { MigrationCaption = "Unknown sections / properties", CanMigrate = false, ShouldMigrate = false };

                unknown.Description.Text = "**Will not be migrated, listed for completeness.**";

                foreach (LegacySettingsPocos.UnknownSection temp in unknownExists)
                {
                    // All items of each unknown section are listed regardless of Ignored, as
                    // section name / item name, with the description appended when present.
                    foreach (MenuItemSet item in temp.PublishGroup)
                    {
                        string itemString = $"{temp.SectionName} / {item.Name}";
                        if (!string.IsNullOrEmpty(item.Description))
                        {
                            itemString = itemString + " (Description: " + item.Description + ")";
                        }
                        unknown.AddUnavailable(itemString, item.Link);
                    }

                    NavigationTest(temp, unknown, ConnectionContext.Informational);
                }

                AddEntities(unknown);
            }
        }

        public ObservableCollection<GroupType> MigrationItems
        {
            get
            {
                return this.migrationItems;
            }
            private set
            {
                migrationItems = value;
            }
        }

        /// <summary>
        /// True when a section has any non-ignored item that needs a warning, either
        /// SupportedWithDefault or NotSupported; plain Supported and Informational items do not
        /// count.
        /// </summary>
        private bool AnythingToMigrate(ClientSet container)
        {
            return container.PublishGroup.Any(i => !i.Ignored && (i.Level == ConnectionContext.SupportedWithDefault || i.Level == ConnectionContext.NotSupported));
        }

        /// <summary>
        /// Adds one entry per non-ignored item whose level is among the requested levels: Supported
        /// and SupportedWithDefault become available lines, Informational become info lines, and
        /// NotSupported become unavailable lines, each passing the item's Link on.
        /// </summary>
        private void NavigationTest(ClientSet container, GroupType item, params ConnectionContext[] level)
        {
            if (level.Contains(ConnectionContext.Supported) || level.Contains(ConnectionContext.SupportedWithDefault))
            {
                foreach (var i in container.PublishGroup.Where(i => (i.Level == ConnectionContext.Supported || i.Level == ConnectionContext.SupportedWithDefault) && !i.Ignored))
                {
                    // A null name becomes an empty string so the description can still be appended
                    // after it.
                    string desc = i.Name ?? "";
                    if (!string.IsNullOrEmpty(i.Description))
                        desc = desc + " - " + i.Description;

                    item.AddAvailable(desc, i.Link);
                }
            }
            if (level.Contains(ConnectionContext.Informational))
            {
                foreach (var i in container.PublishGroup.Where(i => i.Level == ConnectionContext.Informational && !i.Ignored))
                {
                    string desc = $"Program: {i.Name}";
                    if (!string.IsNullOrEmpty(i.Description))
                    {
                        desc = desc + " (Description: " + i.Description + ")";
                    }

                    item.AddInfo(desc, i.Link);
                }
            }
            if (level.Contains(ConnectionContext.NotSupported))
            {
                foreach (var i in container.PublishGroup.Where(i => i.Level == ConnectionContext.NotSupported && !i.Ignored))
                {
                    string desc = $"Option was added to the application, and may not be set on the new version: {i.Name}";
                    if (!string.IsNullOrEmpty(i.Description))
                    {
                        desc = desc + " (Description: " + i.Description + ")";
                    }

                    item.AddUnavailable(desc, i.Link);
                }
            }
        }

        /// <summary>
        /// Appends the groups to MigrationItems in argument order.
        /// </summary>
        private void AddEntities(params GroupType[] c)
        {
            foreach (GroupType item in c)
            {
                MigrationItems.Add(item);
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// True only when the group exists, can be migrated and is still marked for migration.
        /// </summary>
        private bool IsMigrate(GroupType item)
        {
            if (item != null)
            {
                if (item.CanMigrate)
                {
                    return item?.ShouldMigrate ?? false;
                }
            }
            return false;
        }

        private async void buttonImport_Click(object sender, RoutedEventArgs e)
        {
            //check to see what is checked
            List<MigrationOption> toImport = new List<MigrationOption>();
            // Options are added in a fixed category order, whatever the order of the groups on
            // screen.
            if (IsMigrate(email))
                toImport.Add(MigrationOption.Email);
            if (IsMigrate(server))
                toImport.Add(MigrationOption.WebServer);
            if (IsMigrate(general))
                toImport.Add(MigrationOption.General);
            if (IsMigrate(namedConfigs))
                toImport.Add(MigrationOption.NamedConfigs);
            if (IsMigrate(alerts))
                toImport.Add(MigrationOption.Alerts);
            if (IsMigrate(targetHistory))
                toImport.Add(MigrationOption.TargetHistory);

            // The workspace conditions are checked again against a fresh lookup, so it is added
            // only if the section still exists, should be imported and is readable.
            if (IsMigrate(workspace))
            {
                LegacySettingsPocos.Workspace workspaceWrapper = importObjects.PublishGroup<LegacySettingsPocos.Workspace>();
                if (workspaceWrapper != null)
                {
                    if (workspaceWrapper.ShouldImportWorkspace())
                    {
                        if (workspaceWrapper.UnreadableFormat == false)
                        {
                            toImport.Add(MigrationOption.Workspace);
                        }
                    }
                }
            }

            // With nothing selected, the window stays open and no migration starts.
            if (toImport.Count == 0)
            {
                MessageBox.Show(this, "No options are selected for migration.");
                return;
            }

            // The pause note is shown only when the ping server reports collectors.
            bool hasCollectors = WPF.MainWindow.Instance.PingServer.HasAnyCollectors();
            string message =
                $"Are you sure you want to continue?{(hasCollectors ? " Current collection and event dispatching are paused, and will be resumed after this operation." : "")}" +
                "\r\nThis action cannot be undone.";
            
            // Any answer other than OK leaves the window open and starts nothing.
            if (MessageBox.Show(this, message, "Continue migration operation?", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                return;

            // The window closes before the migration task starts; Owner is still used below to
            // parent the status and result windows.
            this.Close();

            //load up the selected items and send to next dialog
            Task<MigrationResult> destination = QueueCollection.NavigateControl(toImport, importObjects);

            // show the status window
            BuilderManager status = BuilderManager.NavigateControl("Waiting for migration...", destination, this.Owner);

            // The results window opens only after the migration task completes.
            MigrationResult result = await destination;

            //open the next window to show the results
            var next = new RegistryLoader(result, toImport, importObjects) { Owner = this.Owner };
            next.Show();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens a search page in the default handler through shell execute, using the clicked
            // link's original string as the query, and marks the navigation handled so the
            // hyperlink does not navigate itself.
            System.Diagnostics.Process.Start(new ProcessStartInfo($"https://issues.example/search?q={e.Uri.OriginalString}") { UseShellExecute = true });
            e.Handled = true;
        }

        private void SubmitFeedback_Clicked(object sender, RequestNavigateEventArgs e)
        {
            // Reports with an empty option list, since no migration has been chosen from this
            // window.
            DatabaseTable.ShowMigrationFailure(this.Owner, importObjects, Enumerable.Empty<MigrationOption>(), null);
        }
    }
}
