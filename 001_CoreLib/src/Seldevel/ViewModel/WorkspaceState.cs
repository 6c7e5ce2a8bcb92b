/*
 * Persists a squad's workspace layout as indented JSON, one file per squad in a workspace folder.
 * Create builds a state from a squad and a layout, and Save writes it under a name built from
 * SquadGuid. FindForSquad reads the files back through FromJson and matches them by the squad's
 * GUID string.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CoreLib;
using Seldevel.Persistence;

namespace Seldevel.ViewModel
{
    /// <summary>
    /// State from a workspace
    /// </summary>
    public class WorkspaceState
    {
        public string SquadGuid { get; set; }

        public string SquadDescription { get; set; }
        
        public JObject Layout { get; set; }

        private static void DeserializationErrorHandler(object sender, Newtonsoft.Json.Serialization.ErrorEventArgs args)
        {
            // Every error is marked handled, so deserialization skips bad members instead of
            // throwing. A partly damaged file still yields a state holding its readable fields.
            args.ErrorContext.Handled = true;
        }

        public static WorkspaceState FromJson(string json)
        {
            var settings = new JsonSerializerSettings { Error = DeserializationErrorHandler };
            var result = JsonConvert.DeserializeObject<WorkspaceState>(json, settings);
            if (result != null)
            {
                // When the JSON has no Layout member, the whole document is kept as the layout. If
                // parsing fails, the error is swallowed and Layout stays null.
                if (result.Layout == null)
                {
                    try
                    {
                        result.Layout = JObject.Parse(json);
                    }
                    catch {}
                }
            }
            return result;
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        public static WorkspaceState Create(ISquad squad, JObject layout)
        {
            return new WorkspaceState { SquadGuid = squad.Guid.ToString(), SquadDescription = squad.Description, Layout = layout };
        }

        public static WorkspaceState FindForSquad(ISquad squad, string workspaceDirectory, Action<Exception> exHandler)
        {
            if (!Directory.Exists(workspaceDirectory) || squad == null)
            {
                return null;
            }

            var files = Directory.GetFiles(workspaceDirectory);
            // Every file in the folder is tried, whatever its extension. A failure goes to
            // exHandler and the scan continues, and the first match in GetFiles order is returned.
            foreach (var file in files)
            {
                try
                {
                    var workspaceState = FromJson(File.ReadAllText(file));
                    if (string.Equals(workspaceState?.SquadGuid, squad.Guid.ToString()))
                    {
                        return workspaceState;
                    }
                }
                catch (Exception e)
                {
                    exHandler(e);
                }
            }

            return null;
        }

        public void Save(string workspaceDirectory)
        {
            var json = ToJson();
            var filename = Path.Combine(workspaceDirectory, BookmarkType.PublishGroup(SquadGuid, ViewTree.PublishGroup(4907)));
            // Creating the folder first lets a first save succeed. An existing file for the same
            // SquadGuid is overwritten.
            Directory.CreateDirectory(workspaceDirectory);
            File.WriteAllText(filename, json);
        }
    }

    
}
