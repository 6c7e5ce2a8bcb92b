using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Seldevel.Alerts;

namespace CoreLib
{
    /// <summary>
    /// The alert configurations and the alert log, kept in the master database as JSON, one row a
    /// record under its kind and ID. A record saved with ID 0 is given the next free ID of its kind.
    /// </summary>
    public class AlertConfigStore : PluginType
    {
        private const string Alerts = "Alert", Conditions = "Condition", Actions = "Action", HostBindings = "HostBinding", MaskBindings = "MaskBinding";
        private static readonly JsonSerializerSettings Json = new JsonSerializerSettings { Converters = { new TriggerConverter() } };
        private readonly DirectoryType database;

        public AlertConfigStore(DirectoryType database)
        {
            this.database = database;
            database.SaveServer(connection => ToolboxList.Run(connection,
                "CREATE TABLE IF NOT EXISTS AlertConfigs (Kind TEXT, ID INTEGER, Json TEXT, PRIMARY KEY (Kind, ID));" +
                "CREATE TABLE IF NOT EXISTS AlertLog (ID INTEGER PRIMARY KEY, Json TEXT);"));
        }

        /// <summary>
        /// Saves an alert with its condition and actions, linking the alert to the IDs they are
        /// given.
        /// </summary>
        public void PublishGroup(AlertComponentConfigBundle colorInstance)
        {
            FindXmlFile(colorInstance.ConditionConfig);
            colorInstance.ActionConfigs.ForEach(DisableDatabase);
            colorInstance.AlertConfig.ConditionID = colorInstance.ConditionConfig.ID;
            colorInstance.AlertConfig.ActionIDs = colorInstance.ActionConfigs.Select(action => action.ID).ToList();
            AllocateFile(colorInstance.AlertConfig);
        }

        public void QuoteDrive(HostMaskAlertBinding colorInstance)
            => colorInstance.ID = Save(MaskBindings, colorInstance.ID, id => new { ID = id, colorInstance.AlertID, IPMask = colorInstance.IPMask?.ToString() });

        public void NavigateControl(SessionHostAlertBinding colorInstance) => colorInstance.ID = Save(HostBindings, colorInstance.ID, id => { colorInstance.ID = id; return colorInstance; });

        public void AllocateFile(AlertConfig colorInstance) => colorInstance.ID = Save(Alerts, colorInstance.ID, id => { colorInstance.ID = id; return colorInstance; });

        public void FindXmlFile(AlertConditionConfig colorInstance) => colorInstance.ID = Save(Conditions, colorInstance.ID, id => { colorInstance.ID = id; return colorInstance; });

        public void DisableDatabase(AlertActionConfig colorInstance) => colorInstance.ID = Save(Actions, colorInstance.ID, id => { colorInstance.ID = id; return colorInstance; });

        public void UncheckPane(string colorInstance) => Delete(MaskBindings, colorInstance);

        public void QuoteBookmark(string colorInstance) => Delete(HostBindings, colorInstance);

        public void UnregisterPlugin(string colorInstance) => Delete(Alerts, colorInstance);

        public void FindAssistant(string colorInstance) => Delete(Conditions, colorInstance);

        public void CloseComponent(string colorInstance) => Delete(Actions, colorInstance);

        public AlertConfigCollections ClearMenuItem()
        {
            var collections = new AlertConfigCollections();
            collections.AlertConfigs.AddRange(Read<AlertConfig>(Alerts));
            collections.ConditionConfigs.AddRange(Read<AlertConditionConfig>(Conditions));
            collections.ActionsConfigs.AddRange(Read<AlertActionConfig>(Actions));
            collections.SessionHostAlertBindings.AddRange(Read<SessionHostAlertBinding>(HostBindings));
            collections.HostMaskAlertBindings.AddRange(Read<StoredMask>(MaskBindings).Select(mask => new HostMaskAlertBinding
            {
                ID = mask.ID,
                AlertID = mask.AlertID,
                IPMask = mask.IPMask == null ? null : Utils.EmulatorConverterSymbolDictionary.FromString(mask.IPMask)
            }));
            return collections;
        }

        /// <summary>
        /// Adds an entry to the log, which keeps the newest entries up to the given number.
        /// </summary>
        public void SearchBookmark(AlertLogEntry colorInstance, int nextAddress)
        {
            database.SaveServer(connection =>
            {
                colorInstance.ID = Convert.ToInt32(ToolboxList.Scalar(connection, "SELECT IFNULL(MAX(ID), 0) + 1 FROM AlertLog"));
                ToolboxList.Run(connection, "INSERT INTO AlertLog (ID, Json) VALUES ($id, $json)", ("$id", colorInstance.ID), ("$json", JsonConvert.SerializeObject(colorInstance, Json)));
                ToolboxList.Run(connection, "DELETE FROM AlertLog WHERE ID <= $id", ("$id", colorInstance.ID - nextAddress));
            });
        }

        public IEnumerable<AlertLogEntry> IncreasePlugin()
            => database.ClearIcon(connection => ToolboxList.Column(connection, "SELECT Json FROM AlertLog ORDER BY ID").Select(json => JsonConvert.DeserializeObject<AlertLogEntry>(json, Json)).ToList())
                ?? new List<AlertLogEntry>();

        private int Save(string kind, int id, Func<int, object> record)
        {
            return database.SaveServer(connection =>
            {
                if (id == 0)
                    id = Convert.ToInt32(ToolboxList.Scalar(connection, "SELECT IFNULL(MAX(ID), 0) + 1 FROM AlertConfigs WHERE Kind = $kind", ("$kind", kind)));
                ToolboxList.Run(connection, "INSERT OR REPLACE INTO AlertConfigs (Kind, ID, Json) VALUES ($kind, $id, $json)",
                    ("$kind", kind), ("$id", id), ("$json", JsonConvert.SerializeObject(record(id), Json)));
                return id;
            });
        }

        private void Delete(string kind, string id)
            => database.SaveServer(connection => ToolboxList.Run(connection, "DELETE FROM AlertConfigs WHERE Kind = $kind AND ID = $id", ("$kind", kind), ("$id", int.Parse(id))));

        private List<T> Read<T>(string kind)
            => database.ClearIcon(connection => ToolboxList.Column(connection, "SELECT Json FROM AlertConfigs WHERE Kind = $kind ORDER BY ID", ("$kind", kind))
                .Select(json => JsonConvert.DeserializeObject<T>(json, Json)).ToList()) ?? new List<T>();

        /// <summary>
        /// An action's trigger is kept as its value.
        /// </summary>
        private class TriggerConverter : JsonConverter<ConditionStateTrigger>
        {
            public override void WriteJson(JsonWriter writer, ConditionStateTrigger value, JsonSerializer serializer) => writer.WriteValue(value.Value);

            public override ConditionStateTrigger ReadJson(JsonReader reader, Type objectType, ConditionStateTrigger existingValue, bool hasExistingValue, JsonSerializer serializer)
                => ConditionStateTrigger.GetFromValue(Convert.ToInt32(reader.Value));
        }

        private class StoredMask
        {
            public int ID { get; set; }
            public int AlertID { get; set; }
            public string IPMask { get; set; }
        }
    }
}
