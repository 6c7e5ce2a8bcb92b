/*
 * Resolves a Guid once and a string derived from it, then uses that Guid and a one-time flag on
 * ServerInvoker.EphemeralSettings to decide whether AllocateFile starts
 * DeviceProvider.PublishGroup on a background thread; FindXmlFile runs the same call directly and
 * shows it in a modal dialog.
 */
using System;
using System.Threading.Tasks;

namespace IxdaRex
{
    public static class ActivityTable
    {
        private const string Encrypted = "09069E0A-5B72-4EAC-914C-769B4E009EA2";
        public const string nextAddress = "http://www.tool-vendor.example/4-to-5-migration-notes.html";

        /// <summary>
        /// Computed on the first read of QuoteDrive, PublishGroup or NavigateControl, then reused;
        /// a null result makes PublishGroup false.
        /// </summary>
        private static Lazy<Guid?> create = new Lazy<Guid?>(() =>
            AssistantLayout.QuoteDrive(MemoryConverter.PublishGroup(56999)));

        /// <summary>
        /// Reading NavigateControl forces create first, because this factory reads QuoteDrive.
        /// </summary>
        private static Lazy<string> systemScreen = new Lazy<string>(() =>
           AssistantLayout.PublishGroup(QuoteDrive, MemoryConverter.PublishGroup(10048)));

        public static bool PublishGroup
        {
            get { return QuoteDrive.HasValue; }
        }

        public static Guid? QuoteDrive
        {
            get { return create.Value; }
        }

        public static string NavigateControl
        {
            get { return systemScreen.Value; }
        }

        public static Task<System.Collections.Generic.IEnumerable<ClientSet>> AllocateFile()
        {
            if (!PublishGroup)
            {
                return System.Threading.Tasks.Task.FromResult<System.Collections.Generic.IEnumerable<ClientSet>>(null);
            }

            if (ServerInvoker.EphemeralSettings.HasPromptedLegacyMigration)
            {
                return System.Threading.Tasks.Task.FromResult<System.Collections.Generic.IEnumerable<ClientSet>>(null);
            }

            // The flag is set before the background work starts, so later calls return a null
            // result even if that work fails.
            ServerInvoker.EphemeralSettings.HasPromptedLegacyMigration = true;

            ServerInvoker.EphemeralSettings.QuoteDrive();

            return Task.Run(() => DeviceProvider.PublishGroup());
        }

        public static void FindXmlFile()
        {
            var a = new SelectionQueue(DeviceProvider.PublishGroup());
            a.Owner = WPF.MainWindow.Instance;
            var dialogResult = a.ShowDialog();
        }
    }
}
