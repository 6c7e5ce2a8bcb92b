namespace CoreLib
{
	using MetaUI;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Converters;
	using ScreenService;
	using System.Dynamic;

    /// <summary>
    /// The screen service's answer, the counterpart of FormContext: the settings and the working
    /// state cross the wire as the Serialized* strings.
    /// </summary>
    [Remoting.ConstructClass(Remoting.ConstructType.Serializer)]
	public class VectorStack : IScreenResponse {
		public VectorStack() { }
		public string HTML { get; set; }
		public string SerializedTraits { get; set; }
		public string SerializedEditableSettings { get; set; }
		public string SerializedWorkingStateData { get; set; }
		public MetaSettings EditableSettings { get; set; }
		public ExpandoObject WorkingStateData { get; set; }

		public void BeforeSerialize()
		{
			SerializedWorkingStateData = WorkingStateData != null ? JsonConvert.SerializeObject(WorkingStateData, new ExpandoObjectConverter()) : string.Empty;
			SerializedEditableSettings = EditableSettings != null ? EditableSettings.Serialize(false) : string.Empty;
		}

		public void AfterDeserialize()
		{
			if (!string.IsNullOrEmpty(SerializedWorkingStateData))
				WorkingStateData = JsonConvert.DeserializeObject<ExpandoObject>(SerializedWorkingStateData, new ExpandoObjectConverter());
			if (!string.IsNullOrEmpty(SerializedEditableSettings))
				EditableSettings = MetaSettings.Deserialize(SerializedEditableSettings);
		}
	}
}
