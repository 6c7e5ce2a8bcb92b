namespace CoreLib
{
	using MetaUI;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Converters;
	using Remoting;
	using ScreenResources;
	using ScreenService;
	using System.Dynamic;

    /// <summary>
    /// Round-trips through the serializer: BeforeSerialize flattens the object members into strings
    /// and AfterDeserialize rebuilds them, so only the Serialized* strings need to cross the wire.
    /// </summary>
    [Remoting.ConstructClass(Remoting.ConstructType.Serializer)]
	public class FormContext : IScreenRequest {
        public FormContext() { }
		public string Page { get; set; }
		public string SerializedEditableSettings { get; set; }
		public MetaUI.MetaSettings EditableSettings { get; set; }

        string serializedWorkingStateData;
		public string SerializedWorkingStateData { get { return serializedWorkingStateData; } set { serializedWorkingStateData = value; } }
		public ExpandoObject WorkingStateData { 
			get {
				return ws;
			}
			set {
				ws = value;
			}
		}
		public string SerializedRequestParams { get; set; }
		public ExpandoObject RequestParams { get; set; }
        /// <summary>
        /// Throws when Page is null, so Page must be set before this is read.
        /// </summary>
        public bool ForAlerts { get { return Page.Contains(Literals.NotificationFolder); } }

		private ExpandoObject ws = new ExpandoObject();

		public void BeforeSerialize()
		{
			// A null member is sent as an empty string, which AfterDeserialize treats as "nothing
			// sent".
			if (WorkingStateData != null)
				SerializedWorkingStateData = JsonConvert.SerializeObject(WorkingStateData, new ExpandoObjectConverter());
			else
				SerializedWorkingStateData = string.Empty;

			if (RequestParams != null)
				SerializedRequestParams = JsonConvert.SerializeObject(RequestParams, new ExpandoObjectConverter());
			else
				SerializedRequestParams = string.Empty;
            
			if (EditableSettings != null)
				SerializedEditableSettings = EditableSettings.Serialize(false);
			else
				SerializedEditableSettings = string.Empty;
		}
		/// <summary>
		/// An empty string leaves working state and params as they were, but empty settings become
		/// the shared defaults, so EditableSettings is never null afterwards.
		/// </summary>
		public void AfterDeserialize()
		{
			if (!string.IsNullOrEmpty(SerializedWorkingStateData))
				WorkingStateData = JsonConvert.DeserializeObject<ExpandoObject>(SerializedWorkingStateData, new ExpandoObjectConverter());
			if (!string.IsNullOrEmpty(SerializedRequestParams))
				RequestParams = JsonConvert.DeserializeObject<ExpandoObject>(SerializedRequestParams, new ExpandoObjectConverter());
			if (!string.IsNullOrEmpty(SerializedEditableSettings))
				EditableSettings = MetaSettings.Deserialize(SerializedEditableSettings);
			else
				EditableSettings = ReferenceCollection.DefaultSettings;
		}
	}
}
