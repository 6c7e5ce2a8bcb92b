using System.Collections.Generic;
using Remoting;
using Seldevel.Controller;

namespace Seldevel.Settings {

    [Contract(1)]
    public interface IBaseConfiguration {
        [Member(1)]
        string Name { get; set; }

        [Member(2)]
        string ID { get; set; }

        [Member(3)]
        ISharedSettings Shared { get; set; }
    }

    [Contract(1)]
    public interface ISharedSettings {
        [Member(1)]
        string Description { get; set; }

        [Member(2)]
        int LatencyLevelWarn { get; set; }

        [Member(3)]
        int LatencyLevelCritical { get; set; }
    }

    /// <summary>
    /// A settings page as the server hands it out: its traits (layout), reference, settings (a
    /// serialized MetaSettings) and HTML template.
    /// </summary>
    [Contract(1)]
    public interface IMetaStuff {
        [Member(1)]
        string Traits { get; set; }

        [Member(2)]
        string Reference { get; set; }

        [Member(3)]
        string Settings { get; set; }

        [Member(4)]
        string Template { get; set; }
    }

    public delegate void DisplaySettingsChangedHandler(DisplaySettings settings);

    public delegate void GeneralSettingsChangedHandler(GeneralSettings settings);

    /// <summary>
    /// Reads a resource file by name; null when it is missing, unless throwExceptions is set.
    /// </summary>
    public delegate string ReadResourceFileDelegate(string resourceName, bool throwExceptions);

    /// <summary>
    /// The hub client's saved state: the sentinels last fetched from the hub.
    /// </summary>
    public class MagHubClientSettings {
        public List<ClientSentinelInfo> SentinelInfos { get; set; } = new List<ClientSentinelInfo>();
    }
}
