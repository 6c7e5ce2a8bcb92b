using System;
using System.Linq;

namespace MagHubShared
{
    /// <summary>The kind of probe a trace sends, shared by both ends of a hub session.</summary>
    public enum GenericPacketType
    {
        Ping,
        Tcp,
        Trace,
    }

    /// <summary>A sentinel (remote agent) as the hub describes it.</summary>
    public class SentinelInfo
    {
        public long ID { get; set; }
        public string UniqueID { get; set; }
        public string Name { get; set; }
        public bool IsOnline { get; set; }
        public string SecurityKey { get; set; }
    }

    /// <summary>The outcome of opening a data stream through the hub.</summary>
    public class StreamConnectionResult
    {
    }

    public enum MagHubConfigMode
    {
        Magneto,
        Sentinel,
        Unmonitor,
        AutoRegister,
        Local,
    }

    /// <summary>
    /// A hub configuration link: "&lt;scheme&gt;://&lt;hub server&gt;/&lt;mode&gt;/&lt;unique ID&gt;", for example
    /// "https://hub.example.com/sentinel/4f2a9c". Links of the program's own scheme name the hub
    /// server without a scheme; it is then reached over https.
    /// </summary>
    public class MagHubConfigUrl
    {
        readonly string text;

        MagHubConfigUrl(string text, MagHubConfigMode mode, string magHubServer, string uniqueID)
        {
            this.text = text;
            Mode = mode;
            MagHubServer = magHubServer;
            UniqueID = uniqueID;
        }

        public MagHubConfigMode Mode { get; }

        /// <summary>The hub's base address, e.g. "https://hub.example.com".</summary>
        public string MagHubServer { get; }

        public string UniqueID { get; }

        public static bool TryParse(string text, out MagHubConfigUrl url)
        {
            url = null;
            if (!Uri.TryCreate(text?.Trim(), UriKind.Absolute, out var uri) || string.IsNullOrEmpty(uri.Host))
                return false;
            var segments = uri.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (segments.Length < 2 || !Enum.TryParse(segments[0], true, out MagHubConfigMode mode) || int.TryParse(segments[0], out _))
                return false;
            var scheme = uri.Scheme == Uri.UriSchemeHttp ? Uri.UriSchemeHttp : Uri.UriSchemeHttps;
            url = new MagHubConfigUrl(text.Trim(), mode, scheme + "://" + uri.Authority, Uri.UnescapeDataString(segments.Last()));
            return true;
        }

        public override string ToString() => text;
    }
}
