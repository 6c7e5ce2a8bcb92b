using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace CoreLib
{
    /// <summary>
    /// A legacy workspace file: its targets and its summaries, read by DockingPaneManager's import.
    /// </summary>
    [XmlRoot("Workspace")]
    public class ComponentList
    {
        [XmlArray("Targets")]
        [XmlArrayItem("Target")]
        public List<MethodTable> Targets { get; set; } = new List<MethodTable>();

        [XmlArray("Summaries")]
        [XmlArrayItem("Summary")]
        public List<ServerLayout> Summaries { get; set; } = new List<ServerLayout>();

        /// <summary>
        /// Reads a workspace from its XML text; text that is not a workspace throws.
        /// </summary>
        public static ComponentList PublishGroup(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (ComponentList)new XmlSerializer(typeof(ComponentList)).Deserialize(reader);
            }
        }
    }

    /// <summary>
    /// One summary of a legacy workspace: its caption, whether it held all targets, its targets and
    /// the hosts whose time graphs were visible.
    /// </summary>
    public class ServerLayout
    {
        [XmlAttribute]
        public string SummaryCaption { get; set; }

        [XmlAttribute]
        public int AllTargets { get; set; }

        [XmlArray("Targets")]
        [XmlArrayItem("Target")]
        public List<SummaryTarget> Targets { get; set; } = new List<SummaryTarget>();

        [XmlArray("TimeGraphs")]
        [XmlArrayItem("TimeGraph")]
        public List<WindowDictionary> TimeGraphs { get; set; } = new List<WindowDictionary>();

        /// <summary>Whether the summary's window was open; written as a child element.</summary>
        public bool IsVisible { get; set; }

        /// <summary>A host of one of the workspace's targets, shown in the summary.</summary>
        public class SummaryTarget
        {
            [XmlAttribute]
            public string TargetID { get; set; }

            [XmlAttribute]
            public int HostID { get; set; }
        }
    }
}
