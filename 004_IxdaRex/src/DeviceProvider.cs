/*
 * Reads legacy settings from INI files and turns them into a list of ClientSet items. The sources
 * are a default config in the ActivityTable.NavigateControl directory, merged with a per-user copy
 * under AppData, plus a per-user alerts file and the script files in the scripts folder.
 * PublishGroup drives the process: GetScripts and LoadSettingsIni feed ReadSettings, which types
 * each section through ReadSection or ReadUnlistedSection and then applies its keys. ReadAlerts
 * runs afterwards because it reads mask associations from those results. Problems are recorded as
 * MenuItemSet entries, mostly at the NotSupported level, on the affected item's PublishGroup list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using IniParser;
using IniParser.Model;
using IniParser.Model.Configuration;
using IniParser.Parser;
using IxdaRex.WPF;
using Utils;
using IxdaRex.WPF.LegacyMigrations;
using static IxdaRex.WPF.LegacyMigrations.LegacySettingsPocos;
using static IxdaRex.WPF.LegacyMigrations.LegacyAlertSettings;

namespace IxdaRex
{
    /// <summary>
    ///     This class is used to gather the legacy settings from an INI file on this system.
    ///     There is no reason to expose it outside of this assembly. :)
    /// </summary>
    internal static class DeviceProvider
    {
        /// <summary>
        /// Matches any run of whitespace; EqualsNormalized deletes every match, so "Ab c" and "abc"
        /// compare equal.
        /// </summary>
        private static readonly Regex NormalizePattern = new Regex(@"\s+");
        /// <summary>
        /// Maps a variable token to its plain-text replacement. A null value marks a token with no
        /// replacement: CheckUnsupportedVariables reports it, and FindAssistant leaves it in place.
        /// </summary>
        private static readonly Dictionary<string, string> TextVariables = new Dictionary<string, string>();
        /// <summary>
        /// The HTML counterpart of TextVariables, used for e-mail bodies and by CloseComponent,
        /// with the same null-value rule.
        /// </summary>
        private static readonly Dictionary<string, string> HtmlVariables = new Dictionary<string, string>();
        /// <summary>
        /// Passed to the first DisableDatabase step in DecryptValue; SecondKey is passed to the
        /// last step.
        /// </summary>
        private static readonly byte[] FirstKey;
        private static readonly byte[] SecondKey;

        /// <summary>
        /// One script file found by GetScripts: its file name without the extension, and whether
        /// its text marks it as enabled by default.
        /// </summary>
        private class ScriptEntry
        {
            private string _name;
            private bool _defaultEnabled;

            public string Name { get { return _name; } set { _name = value; } }
            public bool DefaultEnabled { get { return _defaultEnabled; } set { _defaultEnabled = value; } }
        }

        /// <summary>
        /// Settings are read first and added to root, and root is then passed to ReadAlerts, which
        /// looks up the AlertTargets entry in it. Reversing these two steps would leave every alert
        /// without its mask associations. A missing alerts file simply adds no alerts.
        /// </summary>
        public static IEnumerable<ClientSet> PublishGroup()
        {
            var root = new List<ClientSet>();

            var allScripts = GetScripts();
            var enabledDisabledScripts = ReadSettings(LoadSettingsIni(), allScripts);
            root.AddRange(enabledDisabledScripts);

            var alertSettings = LoadAlertsIni();
            if (alertSettings != null)
            {
                var alertsAndTargets = ReadAlerts(alertSettings, root);
                root.AddRange(alertsAndTargets);
            }

            return root;
        }

        /// <summary>
        /// Duplicate keys and sections are allowed so that repeated entries do not make Parse
        /// throw. The user file is merged over the default data. If the default file is absent, the
        /// method returns null and the user file is never read, so ReadSettings then sees no
        /// sections.
        /// </summary>
        private static IniData LoadSettingsIni()
        {
            var iniParser = new IniDataParser(new IniParserConfiguration() { AllowDuplicateKeys = true, AllowDuplicateSections = true });
            var defaultConfig = Path.Combine(ActivityTable.NavigateControl, KnownStrings.ConfigFileName);
            if (File.Exists(defaultConfig))
            {
                var defaultContents = File.ReadAllText(defaultConfig);
                var data = iniParser.Parse(defaultContents);
                var userConfig = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), KnownStrings.AppDataFolderName, KnownStrings.ConfigFileName);
                if (File.Exists(userConfig))
                {
                    var userContents = File.ReadAllText(userConfig);
                    var userData = iniParser.Parse(userContents);
                    // Merge folds the user's sections and keys into data, so later code sees one
                    // combined view.
                    data.Merge(userData);
                }

                return data;
            }

            return null;
        }

        private static IniData LoadAlertsIni()
        {
            // Uses the parser's default configuration, unlike LoadSettingsIni, so this file does
            // not get the duplicate-key allowance. A missing file returns null, and PublishGroup
            // then skips ReadAlerts.
            var iniParser = new IniDataParser(new IniParserConfiguration());
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), KnownStrings.AppDataFolderName, KnownStrings.AlertsFileName);
            if (File.Exists(path))
            {
                var contents = File.ReadAllText(path);
                var data = iniParser.Parse(contents);
                return data;
            }

            return null;
        }

        /// <summary>
        /// Lists the matching files in the top level of the scripts folder only. A missing folder
        /// gives an empty list, and a file that cannot be read is left out without stopping the
        /// scan.
        /// </summary>
        private static List<ScriptEntry> GetScripts()
        {
            var root = new List<ScriptEntry>();

            var path = Path.Combine(ActivityTable.NavigateControl, KnownStrings.ScriptsDirName);
            try
            {
                var scripts = Directory.GetFiles(path, KnownStrings.ScriptFileExtensionFilter, SearchOption.TopDirectoryOnly);
                for (var i = 0; i < scripts.Length; i++)
                {
                    var scriptPath = scripts[i];
                    try
                    {
                        // A script counts as enabled by default when its text contains the
                        // DefaultScriptConfigurationInclusion string anywhere.
                        var defaultEnabled = File.ReadAllText(scriptPath).Contains(KnownStrings.DefaultScriptConfigurationInclusion);
                        root.Add(new ScriptEntry { Name = Path.GetFileNameWithoutExtension(scriptPath), DefaultEnabled = defaultEnabled  });
                    }
                    catch
                    {
                        // ignored
                    }
                }

                return root;
            }
            catch (DirectoryNotFoundException)
            {
                return new List<ScriptEntry>();
            }
        }

        /// <summary>
        /// Compares two strings after removing all whitespace, using invariant culture and ignoring
        /// case; used to match event names and descriptions written with loose spacing or casing.
        /// </summary>
        private static bool EqualsNormalized(string lhs, string rhs)
        {
            return string.Equals(NormalizePattern.Replace(lhs, string.Empty), NormalizePattern.Replace(rhs, string.Empty), StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Each section becomes one result. ReadSection builds the typed object and may pre-set
        /// values or clear keys first; every key still left in the section is then passed to the
        /// object's QuoteDrive. Any exception in either step replaces that section's result with an
        /// UnknownSection carrying a GenericReadFail entry with the exception message, so one bad
        /// section does not stop the rest. A null master skips this step, but the workspace,
        /// configuration-count and script steps below still run.
        /// </summary>
        private static IEnumerable<ClientSet> ReadSettings(IniData master, IEnumerable<ScriptEntry> scripts)
        {
            var results = new List<ClientSet>();

            if (master != null)
            {
                foreach (var sectionData in master.Sections)
                {
                    ProjectLayout settings;
                    try
                    {
                        // Sections that ReadSection has cleared with ClearKeyData reach the key
                        // loop below with no keys, so their pre-set values are the only ones
                        // applied.
                        settings = ReadSection(sectionData);

                        foreach (var key in sectionData.Keys)
                        {
                            settings?.QuoteDrive(key.KeyName, key.Value);
                        }
                    }
                    catch (Exception ex)
                    {
                        settings = new UnknownSection(sectionData.SectionName);
                        var target = settings.PublishGroup;
                        target?.Add(new MenuItemSet
                        {
                            Name = KnownStrings.GenericReadFail,
                            Description = ex.Message,
                            Level = ConnectionContext.NotSupported
                        });
                    }

                    results.Add(settings);
                }
            }

            string workspaceXml = null;
            // The workspace layout is checked only when a Workspace entry exists and
            // ShouldImportWorkspace returns true.
            var workspace = results.PublishGroup<Workspace>();
            if (workspace?.ShouldImportWorkspace() == true)
            {
                var isReadable = false;
                // The layout counts as readable only if UncheckPane yields the XML,
                // CoreLib.ComponentList.PublishGroup accepts it without throwing, and the text
                // starts with DockingLayout. Any failure after UncheckPane succeeds replaces the
                // workspace's whole issue list with the single UnreadableDockingLayout entry.
                if (MenuItemCollectionSymbolDictionary.UncheckPane(workspace.CurrentWorkspace, out workspaceXml))
                {
                    try
                    {
                        CoreLib.ComponentList.PublishGroup(workspaceXml);
                        isReadable = workspaceXml.StartsWith(KnownStrings.DockingLayout);
                    }
                    catch
                    {
                        // ignored
                    }

                    if (!isReadable)
                    {
                        workspace.UnreadableFormat = true;
                        var list = workspace.PublishGroup;
                        list.Clear();
                        list.Add(new MenuItemSet
                        {
                            Name = KnownStrings.UnreadableDockingLayout,
                            Level = ConnectionContext.NotSupported,
                            Link = KnownStrings.CheckTroubleshootingTips
                        });
                    }
                }
            }

            // Without a Settings entry the count defaults to 1, keeping only configuration index
            // 0. With ConfigCount 2, indexes 0 and 1 stay and index 2 is removed.
            var configCount = results.PublishGroup<Settings>()?.ConfigCount ?? 1;
            // ToList takes a snapshot first, because removing from results while it is being
            // enumerated would throw.
            results.OfType<NamedConfiguration>().ToList().ForEach(configuration =>
            {
                if (configuration.Index >= configCount)
                {
                    results.Remove(configuration);
                }
            });
            // A Scripting entry is created when the INI had none, so the default-enabled scripts
            // can still be listed; it is removed again below if nothing was added to it.
            var scriptPlugins = results.PublishGroup<Scripting>();
            if (scriptPlugins == null)
            {
                scriptPlugins = new Scripting();
                results.Add(scriptPlugins);
            }
            if (scripts != null)
            {
                foreach (var script in scripts)
                {
                    if (!Scripting.IgnoreWhitelist.Contains(script.Name))
                    {
                        // A script is listed if it is enabled by default and not named in
                        // DisabledScripts, or if it is disabled by default and named in
                        // EnabledScripts. For example, a default-enabled script that appears in
                        // DisabledScripts is not listed.
                        if ((script.DefaultEnabled && !scriptPlugins.DisabledScripts.Contains(script.Name)) ||
                            (!script.DefaultEnabled && scriptPlugins.EnabledScripts.Contains(script.Name)))
                        {
                            var addTarget = scriptPlugins.PublishGroup;
                            addTarget?.Add(new MenuItemSet { Level = ConnectionContext.NotSupported, Name = script.Name });
                        }
                    }
                }
            }

            if (!scriptPlugins.PublishGroup.Any())
            {
                results.Remove(scriptPlugins);
            }

            return results;
        }

        /// <summary>
        /// First pass: each section whose name parses as an integer becomes an alert numbered by
        /// that integer, and sections with other names are skipped here. Second pass: latency
        /// alerts look up their numbered event sections. The results list is read only for the
        /// AlertTargets entry.
        /// </summary>
        private static IEnumerable<ClientSet> ReadAlerts(IniData data, List<ClientSet> results)
        {
            var alerts = new List<Alert>();

            var alertScope = results.PublishGroup<AlertTargets>();

            foreach (var sectionData in data.Sections)
            {
                if (int.TryParse(sectionData.SectionName, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number))
                {
                    Alert newAlert;
                    // Only an event value that matches xEventLatencyValue, ignoring whitespace and
                    // case, gives a latency alert. A missing or different value gives an
                    // unsupported-condition alert, and a missing value is shown as "<no value>".
                    if (sectionData.QuoteDrive(KnownStrings.xEventKey, out string eventValue) && EqualsNormalized(eventValue, KnownStrings.xEventLatencyValue))
                    {
                        newAlert = new AlertWithLatencyCondition();
                    }
                    else
                    {
                        eventValue = eventValue ?? "<no value>";
                        newAlert = new AlertWithUnsupportedCondition();
                    }
                    // The event key is set before the raw keys are applied; the loop below passes
                    // the section's own event key again.
                    newAlert.QuoteDrive(KnownStrings.xEventKey, eventValue);
                    newAlert.Number = number;

                    foreach (var key in sectionData.Keys)
                    {
                        newAlert.QuoteDrive(key.KeyName, key.Value);
                    }

                    if (alertScope != null)
                    {
                        // Collects the mask of every association whose AlertNumbers include this
                        // alert's number. For example, masks listed for "2,5" attach to alerts 2
                        // and 5.
                        var alertAssociations = alertScope?.MaskAssociations
                            .Where(maskAssociation => maskAssociation.AlertNumbers.Any(alert => alert == number))
                            .Select(maskAssociation => maskAssociation.Mask);
                        if (alertAssociations.Any())
                        {
                            newAlert.GlobalMaskAssociations.AddRange(alertAssociations);
                        }
                    }

                    alerts.Add(newAlert);
                }
            }

            foreach (var alert in alerts.OfType<AlertWithLatencyCondition>())
            {
                // Events are numbered from 1 to EventCount inclusive. An index with no matching
                // section (located by AlertEventFormat, ignoring case) is skipped without any
                // notice.
                for (var eventCount = 1; eventCount <= alert.EventCount; eventCount++)
                {
                    SectionData eventSectionData;

                    eventSectionData = data.Sections.FirstOrDefault(x => x.SectionName.Equals(string.Format(KnownStrings.AlertEventFormat, alert.Number, eventCount), StringComparison.InvariantCultureIgnoreCase));
                    if (eventSectionData != null)
                    {
                        eventSectionData.QuoteDrive(KnownStrings.xEventType, out string xEventType);
                        // Picks the EventType whose Description attribute matches the section's
                        // type text, ignoring whitespace and case. A missing type or no match
                        // leaves FirstOrDefault's default enum value, which CreateAlertEvent then
                        // switches on like any other.
                        var eventType = Enum.GetValues(typeof(EventType)).Cast<EventType>().FirstOrDefault(p => EqualsNormalized(p.GetType().GetMember(p.ToString())[0].GetCustomAttribute<DescriptionAttribute>()?.Description ?? string.Empty, xEventType ?? string.Empty));
                        AlertEvent ev;
                        try
                        {
                            // A FormatException, such as bad Base64 in a REST or e-mail field, is
                            // recorded on the alert and that event is skipped; other exceptions
                            // are not caught here.
                            ev = CreateAlertEvent(eventType, eventSectionData);
                        }
                        catch (FormatException ex)
                        {
                            var failTarget = alert.PublishGroup;
                            failTarget?.Add(new MenuItemSet
                            {
                                Name = KnownStrings.GenericReadFail,
                                Description = ex.Message,
                                Level = ConnectionContext.NotSupported
                            });
                            continue;
                        }
                        // Keeps the raw type text for messages; UnknownEventTypeValue stands in
                        // when the key is missing.
                        ev.EventTypeName = xEventType ?? KnownStrings.UnknownEventTypeValue;
                        ev.QuoteDrive(KnownStrings.xEventType, eventType);
                        switch (ev)
                        {
                            case EventNotMigrated _:
                                {
                                    var addTarget = alert.PublishGroup;
                                    addTarget?.Add(new MenuItemSet { Level = ConnectionContext.NotSupported, Name = string.Format(KnownStrings.AlertEventNotMigratedFormat, ev.EventTypeName, KnownStrings.IssuesUrl) });
                                    break;
                                }
                            case EventUnsupported _:
                                {
                                    var addTarget = alert.PublishGroup;
                                    addTarget?.Add(new MenuItemSet { Level = ConnectionContext.NotSupported, Name = string.Format(KnownStrings.AlertEventUnsupportedFormat, ev.EventTypeName, KnownStrings.IssuesUrl) });
                                    break;
                                }
                        }

                        // Property issues that are at the NotSupported level and not marked
                        // Ignored are copied up to the alert so they appear with it.
                        foreach (var propertyIssue in ev.PublishGroup.Where(p => p.Level == ConnectionContext.NotSupported && !p.Ignored))
                        {
                            var addTarget = alert.PublishGroup;
                            addTarget?.Add(new MenuItemSet { Level = ConnectionContext.NotSupported, Name = string.Format(KnownStrings.AlertEventPropertyNotMigrated, propertyIssue.Level, ev.EventTypeName, propertyIssue.Name) });
                        }

                        // The event is attached even when it was reported above as not migrated or
                        // unsupported, so it still appears under the alert.
                        alert.Events.Add(ev);
                    }
                }
            }

            return alerts;
        }

        /// <summary>
        /// Each case creates the matching event object and copies every key of the section onto it
        /// through ApplyKeys. Encoded fields are first decoded and written back into section.Keys,
        /// so ApplyKeys sees the decoded text; that order is required. Text fields are then scanned
        /// for variables that have no replacement. Any EventType without a case gives
        /// EventUnsupported.
        /// </summary>
        private static AlertEvent CreateAlertEvent(EventType eventType, SectionData section)
        {
            switch (eventType)
            {
                case EventType.AddTimeGraphComment:
                    {
                        var comment = new EventTimegraphComment();
                        ApplyKeys(comment);
                        return comment;
                    }
                case EventType.AddToSummary:
                    {
                        var summaryAdd = new EventSummaryAdd();
                        ApplyKeys(summaryAdd);
                        return summaryAdd;
                    }
                case EventType.RemoveFromSummary:
                    {
                        var summaryRemove = new EventSummaryRemove();
                        ApplyKeys(summaryRemove);
                        return summaryRemove;
                    }
                case EventType.LaunchExecutable:
                    {
                        var launchExecutable = new EventLaunchExecutable();
                        ApplyKeys(launchExecutable);
                        return launchExecutable;
                    }
                case EventType.LogToFile:
                    {
                        var logToFile = new EventLogToFile();
                        section.PublishGroup(KnownStrings.xEventLogFileMask, out string _);
                        var addTarget = logToFile.PublishGroup;
                        addTarget?.Add(new MenuItemSet
                        {
                            Name = KnownStrings.LogToFileMigrationNotice,
                            Level = ConnectionContext.Informational,
                            Link = KnownStrings.LogToFileMigrationUrl
                        });
                        // The informational notice is added before the keys are applied, and the
                        // variable check runs after, so LogFileNameMask already holds the
                        // section's value.
                        ApplyKeys(logToFile);
                        CheckUnsupportedVariables(TextVariables, logToFile, logToFile.LogFileNameMask);
                        return logToFile;
                    }
                case EventType.PlaySound:
                    {
                        var playSound = new EventPlaySound();
                        ApplyKeys(playSound);
                        return playSound;
                    }
                case EventType.RestCall:
                    {
                        var restCall = new EventRestCall();
                        if (section.QuoteDrive(KnownStrings.xEventRestBody, out string body))
                        {
                            // Invalid Base64 throws FormatException, which ReadAlerts catches and
                            // records on the alert.
                            section.Keys[KnownStrings.xEventRestBody] = Encoding.UTF8.GetString(Convert.FromBase64String(body));
                        }
                        ApplyKeys(restCall);
                        CheckUnsupportedVariables(TextVariables, restCall, restCall.RESTBody);
                        CheckUnsupportedVariables(TextVariables, restCall, restCall.RESTAddress);
                        return restCall;
                    }
                case EventType.SendEmail:
                    {
                        var sendEmail = new EventSendEmail();
                        if (section.QuoteDrive(KnownStrings.xEventEMailSubject, out string subject))
                        {
                            section.Keys[KnownStrings.xEventEMailSubject] = Encoding.UTF8.GetString(Convert.FromBase64String(subject));
                        }
                        if (section.QuoteDrive(KnownStrings.xEventEMailBody, out string body))
                        {
                            section.Keys[KnownStrings.xEventEMailBody] = Encoding.UTF8.GetString(Convert.FromBase64String(body));
                        }
                        // The subject is checked against the plain-text variables; the body and
                        // HTML fields are checked against the HTML variables.
                        ApplyKeys(sendEmail);
                        CheckUnsupportedVariables(TextVariables, sendEmail, sendEmail.EMailSubject);
                        CheckUnsupportedVariables(HtmlVariables, sendEmail, sendEmail.EMailBody);
                        CheckUnsupportedVariables(HtmlVariables, sendEmail, sendEmail.EMailHTML);
                        return sendEmail;
                    }
                case EventType.TrayNotification:
                    {
                        var trayNotification = new EventTrayNotification();
                        ApplyKeys(trayNotification);
                        CheckUnsupportedVariables(TextVariables, trayNotification, trayNotification.PopupText);
                        return trayNotification;
                    }
                default:
                    {
                        var unsupported = new EventUnsupported();
                        ApplyKeys(unsupported);
                        return unsupported;
                    }
            }

            // A local function that captures the section parameter and passes each key and value
            // to QuoteDrive on the target.
            void ApplyKeys(ProjectLayout sectionSettings)
            {
                foreach (var key in section.Keys)
                {
                    sectionSettings.QuoteDrive(key.KeyName, key.Value);
                }
            }
        }

        /// <summary>
        /// Only entries with a null value count as unsupported, and each of them found in text adds
        /// one NotSupported entry linking to VariablesHelpUrl. A variable that occurs several times
        /// in text is reported once.
        /// </summary>
        private static void CheckUnsupportedVariables(Dictionary<string, string> variables, ClientSet target, string text)
        {
            var unsupported = variables
                .Where(pair => pair.Value == null)
                .Select(pair => pair.Key)
                .Where(variable => text.Contains(variable))
                .ToList();
            if (unsupported.Count > 0)
            {
                foreach (var variable in unsupported)
                {
                    var addTarget = target.PublishGroup;
                    addTarget?.Add(new MenuItemSet
                    {
                        Name = string.Format(KnownStrings.UnsupportedVariableFormat, variable, KnownStrings.IssuesUrl),
                        Level = ConnectionContext.NotSupported,
                        Link = KnownStrings.VariablesHelpUrl
                    });
                }
            }
        }

        /// <summary>
        /// Replaces each plain-text variable that has a replacement value, in dictionary order;
        /// variables with a null value are left in the text unchanged.
        /// </summary>
        public static string FindAssistant(string text)
        {
            foreach (var pair in TextVariables)
            {
                if (pair.Value != null)
                {
                    text = text.Replace(pair.Key, pair.Value);
                }
            }

            return text;
        }

        /// <summary>
        /// Works like FindAssistant but uses the HTML replacement table.
        /// </summary>
        public static string CloseComponent(string text)
        {
            foreach (var pair in HtmlVariables)
            {
                if (pair.Value != null)
                {
                    text = text.Replace(pair.Key, pair.Value);
                }
            }

            return text;
        }

        /// <summary>
        /// Base64-decodes the value, runs it through DisableDatabase with FirstKey, then
        /// UncheckPane, then DisableDatabase with SecondKey, and reads the resulting bytes as
        /// UTF-8. Bad Base64 throws, and ReadSettings turns that into an UnknownSection.
        /// </summary>
        private static string DecryptValue(string value)
        {
            var bytes = PcitureScopeSymbolDictionary.DisableDatabase(PcitureScopeSymbolDictionary.UncheckPane(PcitureScopeSymbolDictionary.DisableDatabase(Convert.FromBase64String(value), FirstKey)), SecondKey);
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Splits on ScriptListSeparator while dropping empty pieces, strips surrounding double
        /// quotes, and drops pieces that become empty. For example, "a", an empty piece and "b"
        /// give ["a", "b"], and a piece of just "" is dropped.
        /// </summary>
        public static string[] SearchBookmark(string value)
        {
            var names = new List<string>();
            var parts = value.Split(new[] { KnownStrings.ScriptListSeparator }, StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < parts.Length; i++)
            {
                var name = parts[i].Trim('"');
                if (!string.IsNullOrEmpty(name))
                {
                    names.Add(name);
                }
            }

            return names.ToArray();
        }

        /// <summary>
        /// The switch compares the section name after ToLowerInvariant, so each case constant must
        /// be lowercase to match. Some cases pre-set values or clear the section's keys, which
        /// controls what ReadSettings' key loop applies afterwards. Names not listed here go to
        /// ReadUnlistedSection.
        /// </summary>
        private static ProjectLayout ReadSection(SectionData data)
        {
            ProjectLayout settings;
            var sectionName = data.SectionName.ToLowerInvariant();
            switch (sectionName)
            {
                case KnownStrings.xHistorySection:
                    {
                        var history = new IxdaRex.WPF.LegacyMigrations.LegacySettingsPocos.History();
                        // With count 3, the keys for host indexes 0, 1 and 2 are read, and any
                        // missing index is skipped. The keys are then cleared so that the raw host
                        // keys are not applied again. If the count key is absent, nothing is
                        // cleared and the keys are applied raw.
                        if (data.QuoteDrive(KnownStrings.xHistoryEntryCount, out int count))
                        {
                            var entries = new List<string>();
                            for (var i = 0; i < count; i++)
                            {
                                if (data.QuoteDrive($"{KnownStrings.xHistoryHost}{i}", out string v))
                                {
                                    entries.Add(v);
                                }
                            }

                            data.ClearKeyData();
                            history.QuoteDrive(KnownStrings.xHistoryEntries, entries);
                        }
                        settings = history;
                        break;
                    }
                case KnownStrings.xAdvancedSection:
                    {
                        var advanced = new Advanced();
                        settings = advanced;
                        break;
                    }
                case KnownStrings.xPositionSettings:
                    {
                        var position = new Position();
                        settings = position;
                        break;
                    }
                case KnownStrings.xInternetSettings:
                    {
                        var internet = new Internet();
                        settings = internet;
                        break;
                    }
                case KnownStrings.xGraphSettings:
                    {
                        var graph = new Graph();
                        settings = graph;
                        break;
                    }
                case KnownStrings.xSummarySettings:
                    {
                        var summary = new Summary();
                        settings = summary;
                        break;
                    }
                case KnownStrings.xHTTPServerSettings:
                    {
                        var httpServer = new HTTPServer();
                        if (data.QuoteDrive(KnownStrings.xHTTPHomePage, out string v))
                        {
                            httpServer.QuoteDrive(KnownStrings.xHTTPHomePage, DecryptValue(v));
                        }
                        settings = httpServer;
                        break;
                    }
                case KnownStrings.xEMailSettings:
                    {
                        var email = new EMail();
                        if (data.QuoteDrive(KnownStrings.xEMailSmtpHostName, out string host))
                        {
                            email.QuoteDrive(KnownStrings.xEMailSmtpHostName, DecryptValue(host));
                        }
                        settings = email;
                        break;
                    }
                case KnownStrings.xSamplesSection:
                    {
                        var samples = new Samples();
                        settings = samples;
                        break;
                    }
                case KnownStrings.xMagPingDocking:
                    {
                        var workspace = new Workspace();
                        settings = workspace;
                        break;
                    }
                case KnownStrings.xSectionSettings:
                    {
                        var settingsSection = new IxdaRex.WPF.LegacyMigrations.LegacySettingsPocos.Settings();
                        settings = settingsSection;
                        break;
                    }
                case KnownStrings.xHTTPServerMapping:
                    {
                        var mapping = new HTTPServerMapping();
                        settings = mapping;
                        break;
                    }
                // The section's keys are discarded and the whole section is reported as deprecated
                // at the NotSupported level.
                case KnownStrings.xTimeGraphSettings:
                    {
                        var timeGraphIntervals = new TimeGraphIntervals();
                        data.ClearKeyData();
                        var addTarget = timeGraphIntervals.PublishGroup;
                        addTarget.Add
                        (
                            new MenuItemSet
                            {
                                Level = ConnectionContext.NotSupported,
                                Name = KnownStrings.xTimeGraphSettingsDeprecated
                            }
                        );
                        settings = timeGraphIntervals;
                        break;
                    }
                case KnownStrings.xScriptsSection:
                    {
                        var scripting = new Scripting();
                        if (data.QuoteDrive(KnownStrings.xScriptsEnabled, out string v))
                        {
                            scripting.EnabledScripts.AddRange(SearchBookmark(v));
                        }
                        if (data.QuoteDrive(KnownStrings.xScriptsDisabled, out string x))
                        {
                            scripting.DisabledScripts.AddRange(SearchBookmark(x));
                        }
                        settings = scripting;
                        break;
                    }
                // Each key is a mask and its value is a comma list of alert numbers. For example,
                // "3,0,5" keeps [3, 5], because numbers below 1 are dropped, and a mask left with
                // no numbers is not stored. A non-numeric entry makes int.Parse throw, and
                // ReadSettings then records the whole section as unreadable.
                case KnownStrings.xMaskAssociations:
                    {
                        var scope = new AlertTargets();
                        foreach (var pair in data.Keys)
                        {
                            var mask = new AlertTargets.MaskAssociation()
                            {
                                Mask = pair.KeyName,
                                AlertNumbers = pair.Value.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries)
                                    .Select(x => int.Parse(x))
                                    .Where(x => x > 0)
                                    .ToList()
                            };
                            if (mask.AlertNumbers.Any())
                            {
                                scope.MaskAssociations.Add(mask);
                            }
                        }

                        data.ClearKeyData();
                        settings = scope;
                        break;
                    }
                // These script sections have their keys discarded before the shared fallback, so
                // at most an empty typed object is produced from them.
                case KnownStrings.xScriptType:
                case KnownStrings.xScriptSettings:
                case KnownStrings.xScriptEvents:
                    {
                        data.ClearKeyData();
                        settings = ReadUnlistedSection(data, sectionName);
                        break;
                    }
                default:
                    {
                        settings = ReadUnlistedSection(data, sectionName);
                        break;
                    }
            }
            return settings;
        }

        /// <summary>
        /// Names starting with xPingLogSettings become a NamedConfiguration whose Index is the
        /// integer after the first six characters. A non-numeric remainder throws FormatException,
        /// which ReadSettings catches. Any other name gives an UnknownSection that keeps the
        /// original-case section name.
        /// </summary>
        private static ProjectLayout ReadUnlistedSection(SectionData data, string sectionName)
        {
            if (sectionName.StartsWith(KnownStrings.xPingLogSettings))
            {
                var startSetting = int.Parse(sectionName.Substring(6, sectionName.Length - 6), NumberStyles.Integer, CultureInfo.InvariantCulture);
                var ping = new NamedConfiguration
                {
                    Index = startSetting
                };
                if (data.QuoteDrive(KnownStrings.xPingLogStartingHop, out int startingHop))
                {
                    // A starting hop of -1 is still stored, but it is also reported as needing
                    // migration.
                    if (startingHop == -1)
                    {
                        var addTarget = ping.PublishGroup;
                        addTarget?.Add(new MenuItemSet
                        {
                            Name = KnownStrings.xPingLogStartingHopNeedsMigration,
                            Level = ConnectionContext.NotSupported
                        });
                    }
                    ping.StartingHop = startingHop;
                }
                if (data.QuoteDrive(KnownStrings.xPingLogHost, out string v))
                {
                    // The decoded host is written back into the section's keys so that
                    // ReadSettings' key loop applies the decoded value rather than the Base64
                    // text.
                    var host = Encoding.UTF8.GetString(Convert.FromBase64String(v));
                    data.Keys[KnownStrings.xPingLogHost] = host;
                }
                if (data.QuoteDrive(KnownStrings.xPingLogPacketSize, out string s))
                {
                    if (s.Contains(KnownStrings.xSamplesSection))
                    {
                        data.Keys[KnownStrings.xPingLogPacketSize] = s;
                    }
                }
                if (data.QuoteDrive(KnownStrings.xPingLogMode, out int mode))
                {
                    const int timeout = 2;
                    var modeNeedsMigration = new MenuItemSet
                    {
                        Name = KnownStrings.xPingLogModeNeedsMigration
                    };

                    // Mode 2 only gets a notice at the Supported level; any other mode is
                    // flagged as NotSupported with the page heap tips link.
                    if (mode != timeout)
                    {
                        modeNeedsMigration.Level = ConnectionContext.NotSupported;
                        modeNeedsMigration.Name = KnownStrings.xPingLogModePageHeapNeedsMigration;
                        modeNeedsMigration.Link = KnownStrings.BlackBoxPageHeapTipsUrl;
                    }
                    else
                    {
                        modeNeedsMigration.Level = ConnectionContext.Supported;
                    }

                    var addTarget = ping.PublishGroup;
                    addTarget?.Add(modeNeedsMigration);
                    // The mode value is stored whatever level the notice above was given.
                    ping.PacketCargoType = mode;
                }
                return ping;
            }

            // The original-case SectionName is used here, not the lowercased name used for
            // matching.
            return new UnknownSection(data.SectionName);
        }
    }
}
