/*
 * Packs a workspace into one zip archive at pp2Path. The archive first gets the model JSON, built
 * from the squad and the legacy configuration, under a fixed entry name. It then gets one entry
 * per collector session, holding the bytes that SavePP2 returns. Cancellation is checked once
 * after the session data is fetched and again before each collector, so a cancelled call throws
 * OperationCanceledException out of the using block.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Licensing;
using Seldevel.Persistence;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json.Linq;

namespace CoreLib
{
    /// <summary>Writes the workspace model and the session data of every collector into a single archive,
    /// from which all collectors, summaries and windows can be restored later.</summary>
    public static class DockingPaneAttribute
    {
        public static async Task Create(IPingServer coreLibrary, ISquad pp2, JObject legacyConfiguration, string pp2Path, ILicense license, CancellationToken? cancellationToken = default(CancellationToken?))
        {
            using (var archive = ZipFile.Create(pp2Path))
            {
                var modelJson = Seldevel.ViewModel.WorkspaceState.Create(pp2, legacyConfiguration).ToJson();
                archive.AddFile(Seldevel.Data.GuidMenu.PacketCaption14, modelJson);

                var allSessionData = coreLibrary.GetCollectorSessionData();
                cancellationToken?.ThrowIfCancellationRequested();

                for (int ttt = 0; ttt < allSessionData.Length; ttt++)
                {
                    var elem = allSessionData[ttt];
                    cancellationToken?.ThrowIfCancellationRequested();
                    // Each collector is awaited in turn, so entries are added in the order of the
                    // session data array.
                    var topLevelCapsule = await coreLibrary.SavePP2(elem.CollectorID, default(DateTime), default(DateTime), -1, license);
                    // Entry names combine the session ID with a fixed suffix, so two sessions with
                    // the same ID would produce two entries with the same name.
                    archive.AddFile(string.Concat(elem.SessionID, Seldevel.Data.GuidMenu.PacketCaption16), topLevelCapsule);
                }
            }
        }
    }
}
