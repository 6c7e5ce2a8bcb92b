using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using CoreLib;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Persistence;
using Seldevel.ViewModel;

namespace IxdaRex.WPF
{
    /// <summary>
    /// Imports a legacy workspace file (its target and summary list) into a new squad, through the
    /// engine's restore operation; the targets' saved data is read from the file's folder when asked.
    /// </summary>
    internal static class WorkspaceImporter
    {
        public static WorkspaceImportReport Import(IPingServer pingServer, string fileName, bool loadSavedData, Action<Exception> exceptionHandler)
        {
            if (IsArchive(fileName))
                return new WorkspaceImportReport { ImportTask = new Lazy<Task<WorkspaceImportResult>>(() => Task.Run(() => ImportArchive(pingServer, fileName))) };
            var components = ComponentList.PublishGroup(Utils.MenuItemCollectionSymbolDictionary.PublishGroup(fileName));
            var squad = pingServer.StartNewSquad(Path.GetFileNameWithoutExtension(fileName));
            var operation = new DockingPaneManager(Path.GetDirectoryName(fileName), components, pingServer, loadSavedData);
            operation.TargetFailed += (message, ex) => exceptionHandler(ex);
            return new WorkspaceImportReport
            {
                ImportOperation = operation,
                ImportTask = new Lazy<Task<WorkspaceImportResult>>(async () => new WorkspaceImportResult
                {
                    LegacyWorkspaceResult = await operation.ImportTask.Value,
                    WorkspaceState = WorkspaceState.Create(squad, null),
                }),
            };
        }

        /// <summary>
        /// An exported workspace (an archive, as DockingPaneAttribute writes it): its model entry,
        /// then each session entry loaded into a new squad through the ping server's .pp2 load.
        /// </summary>
        private static WorkspaceImportResult ImportArchive(IPingServer pingServer, string fileName)
        {
            using (var archive = new ICSharpCode.SharpZipLib.Zip.ZipFile(fileName))
            {
                var model = Seldevel.Data.GuidMenu.PacketCaption14;
                var state = WorkspaceState.FromJson(archive.ReadAllText(model));
                var squad = pingServer.StartNewSquad(state?.SquadDescription ?? Path.GetFileNameWithoutExtension(fileName));
                foreach (var entry in archive.GetFiles().Where(entry => entry.Name != model).ToList())
                    pingServer.LoadPP2(archive.ReadAllBytes(entry), null, -1, true, null, null, true);
                return new WorkspaceImportResult { WorkspaceState = WorkspaceState.Create(squad, state?.Layout) };
            }
        }

        private static bool IsArchive(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
                return stream.ReadByte() == 'P' && stream.ReadByte() == 'K';
        }
    }

    internal class WorkspaceImportReport
    {
        public Lazy<Task<WorkspaceImportResult>> ImportTask { get; set; }

        public DockingPaneManager ImportOperation { get; set; }
    }

    internal class WorkspaceImportResult
    {
        public WorkspaceState WorkspaceState { get; set; }

        public AssemblyLoader LegacyWorkspaceResult { get; set; }
    }

    /// <summary>
    /// Keeps the state of an imported workspace as the state of its squad.
    /// </summary>
    internal static class SessionManager
    {
        public static void MigrateKnowledgeBases(WorkspaceState workspaceState)
        {
            if (workspaceState != null)
                StreamFactory.AllocateFile(workspaceState);
        }
    }

    /// <summary>
    /// The stored squads; double-clicking one opens it.
    /// </summary>
    internal class ProjectList : Window
    {
        public ProjectList()
        {
            Owner = MainWindow.Instance;
            Width = 400;
            Height = 300;
            var list = new ListBox { ItemsSource = MainWindow.Instance.PingServer.GetAllStoredSquads(), DisplayMemberPath = nameof(ISquad.Description) };
            list.MouseDoubleClick += (sender, e) =>
            {
                if (list.SelectedItem is ISquad squad)
                {
                    MainWindow.Instance.PingServer.OpenSquad(squad.Guid.ToString());
                    Close();
                }
            };
            Content = list;
        }
    }
}
