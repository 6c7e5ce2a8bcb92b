/*
 * Reports a failed settings migration. The migration result, options and legacy settings are
 * bundled into SubmissionData and serialized to indented JSON. That JSON and up to three settings
 * or diagnostic files are collected as name/content pairs and passed to
 * CoreLib.DiskService.QuoteDrive. The result becomes an attachment with a .zip file name and the
 * application/zip type. A MigrationException built from the result's errors is wrapped, handed to
 * the main window's exception handler, and shown in a modal ControlType dialog that carries the
 * attachment.
 */
using IxdaRex.WPF;
using IxdaRex.WPF.LegacyMigrations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Newtonsoft.Json;

namespace IxdaRex.WPF.LegacyMigrations
{
    /// <summary>
    /// Exists only to give the three inputs named properties in the serialized JSON.
    /// </summary>
    class SubmissionData
    {
        public MigrationResult MigrationResult { get; set; }
        public IEnumerable<MigrationOption> MigrationOptions { get; set; }
        public IEnumerable<ClientSet> LegacySettings { get; set; }
    }
}

namespace IxdaRex
{
    public static class DatabaseTable
    {
        public static void ShowMigrationFailure(Window owner, IEnumerable<ClientSet> legacySettings, IEnumerable<IxdaRex.WPF.LegacyMigrations.MigrationOption> migrationOptions, IxdaRex.WPF.LegacyMigrations.MigrationResult migrationResult)
        {
            var data = new SubmissionData
            {
                MigrationResult = migrationResult,
                MigrationOptions = migrationOptions,
                LegacySettings = legacySettings
            };
            
            // The list holds pairs laid out flat, each name followed by its content, so every
            // AddRange adds exactly two strings.
            var entries = new List<string>();
            // A null migrationResult or a null collection is still serialized, appearing as null
            // in the JSON.
            var migrationJson = JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.Indented);
            entries.AddRange(new[] {"MigrationFailureCauseJson", migrationJson});
            
            // Each file read is wrapped separately with an empty catch, so a missing or unreadable
            // file drops only its own pair and the dialog is still shown.
            try
            {
                var settingsPath = System.IO.Path.Combine(ActivityTable.NavigateControl, "Settings.xml");
                if (File.Exists(settingsPath))
                    entries.AddRange(new[] {"MigrationDataSource", File.ReadAllText(settingsPath)});
            }
            catch {}

            const string ixdaRexAppDataFolder = "IxdaRex 5.0";
            const string settingsFileName = "Settings.xml";
            const string diagnosticOutputFileName = "DiagnosticOutput.txt";

            try
            {
                var v5SettingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ixdaRexAppDataFolder, settingsFileName);
                if (File.Exists(v5SettingsPath))
                {
                    var v5Settings = File.ReadAllText(v5SettingsPath);
                    entries.AddRange(new []{ "MigrationDataSourceV5Settings", v5Settings });
                }
            }
            catch{}

            try
            {
                var v5DiagnosticPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ixdaRexAppDataFolder, diagnosticOutputFileName);
                if (File.Exists(v5DiagnosticPath))
                {
                    var v5DiagnosticLog = File.ReadAllText(v5DiagnosticPath);
                    entries.AddRange(new []{ diagnosticOutputFileName, v5DiagnosticLog });
                }
            }
            catch{}

            var dataAttachment = new CoreLib.MethodList.PageManager(CoreLib.DiskService.QuoteDrive(entries.ToArray()), "HetPacket-settings-with-migration-failure.zip", "application/zip");
            
            // With a result, every exception collection held in the Value of each
            // MigrationExceptions entry is flattened into one list. For example, entries holding 2
            // and 1 exceptions give 3 inner exceptions. Without a result, the fixed-message
            // constructor is used.
            var exception = migrationResult != null
                ? new MigrationException(migrationResult.MigrationExceptions.SelectMany(p => p.Value))
                : new MigrationException();
            var exWrapper = new Seldevel.ExceptionManagement.ExceptionBundle(exception);
            MainWindow.ExceptionHandler.DeleteVector(exWrapper, true);
            
            // The dialog is modal under the given owner, with the zip data added to its
            // ExtraAttachments.
            new ControlType(exWrapper, MainWindow.ExceptionHandler)
            {
                Owner = owner,
                ExtraAttachments = { dataAttachment }
            }.ShowDialog();
        }
    }
}
