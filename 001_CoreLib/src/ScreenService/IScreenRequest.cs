using System.Dynamic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Remoting;

namespace ScreenService
{
    /// <summary>
    /// Request sent to the screen service. The settings and state objects travel as serialized
    /// strings.
    /// </summary>
    [Contract(1)]
    public interface IScreenRequest
    {
        [Member(1)]
        string Page { get; set; }

        //used for serialization
        [Member(2)]
        string SerializedEditableSettings { get; set; }

        //not serialized directly; handled in BeforeSerialize/AfterDeserialize
        MetaUI.MetaSettings EditableSettings { get; set; }

        /// <summary>
        /// The string form of WorkingStateData. It is filled in before serialization and read back
        /// after deserialization.
        /// </summary>
        [Member(3)]
        string SerializedWorkingStateData { get; set; }

        //not serialized directly; handled in BeforeSerialize/AfterDeserialize
        ExpandoObject WorkingStateData { get; }

        /// <summary>
        /// The string form of RequestParams, handled the same way.
        /// </summary>
        [Member(4)]
        string SerializedRequestParams { get; set; }

        //not serialized directly; handled in BeforeSerialize/AfterDeserialize
        ExpandoObject RequestParams { get; }

        /// <summary>
        /// Must run before sending so that the serialized strings reflect the object properties.
        /// </summary>
        [BeforeSerialize]
        void BeforeSerialize();

        /// <summary>
        /// Must run after receiving so that the object properties are rebuilt from the strings.
        /// </summary>
        [AfterDeserialize]
        void AfterDeserialize();

        /// <summary>
        /// Not marked as a member, so it is not part of the transferred fields.
        /// </summary>
        bool ForAlerts { get; }
    }
}
