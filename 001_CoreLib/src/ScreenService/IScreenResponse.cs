/*
 * Response contract carrying HTML along with string forms of traits, editable settings and working
 * state, plus typed settings and state objects and the two serialization hooks.
 */
using System.Dynamic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Remoting;

namespace ScreenService
{
    [Contract(1)]
    public interface IScreenResponse
    {
        [Member(1)]
        string HTML { get; set; }

        [Member(2)]
        string SerializedTraits { get; set; }

        /// <summary>
        /// The Member numbers here run 1, 2, 4, 5 and skip 3; keep each existing number attached to
        /// the same property.
        /// </summary>
        [Member(4)]
        string SerializedEditableSettings { get; set; }

        //serialized object
        [Member(5)]
        string SerializedWorkingStateData { get; set; }

        //not serialized directly; handled in BeforeSerialize/AfterDeserialize
        MetaUI.MetaSettings EditableSettings { get; set; }

        //not serialized directly; handled in BeforeSerialize/AfterDeserialize
        ExpandoObject WorkingStateData { get; }

        /// <summary>
        /// Runs before the response is serialized, so the string members are expected to be filled
        /// by the time it returns.
        /// </summary>
        [BeforeSerialize]
        void BeforeSerialize();

        /// <summary>
        /// Runs after deserialization, once the string members hold the incoming data.
        /// </summary>
        [AfterDeserialize]
        void AfterDeserialize();
    }
}
