namespace MagHubShared.SessionSyncState
{
    /// <summary>How far a session's data has been synced to the hub: the last ID of each kind sent.</summary>
    public class MagnetoSessionSyncState
    {
        public long SessionID { get; set; }
        public long SentinelID { get; set; }
        public string SessionUniqueID { get; set; }
        public long LastCommentUpdateID { get; set; }
        public long LastExceptionBundleID { get; set; }
        public long LastHostUpdateID { get; set; }
        public long LastRouteID { get; set; }
        public long LastSampleSetID { get; set; }
    }
}

namespace MagHubShared.Messaging.Messages.MagnetoMessages
{

    /// <summary>Asks a sentinel to start a trace session.</summary>
    public class CreateNewSessionMessage
    {
        public long SentinelID { get; set; }
        public string RequestUniqueID { get; set; }
        public string MagnetoUniqueID { get; set; }
        public string ConfigID { get; set; }
        public string ConfigJson { get; set; }
        public GenericPacketType GenericPacketType { get; set; }
        public string TargetDescription { get; set; }
        /// <summary>Milliseconds.</summary>
        public uint TraceInterval { get; set; }
    }

    /// <summary>Asks a sentinel to scan its local network.</summary>
    public class LndRequestMessage
    {
        public long SentinelID { get; set; }
        public string MagnetoUniqueID { get; set; }
        public string RequestGuid { get; set; }
        public bool UseProtocolArp { get; set; }
        public bool UseProtocolSsdp { get; set; }
        public bool UseProtocolSubnetPing { get; set; }
        public bool UseProtocolZeroconf { get; set; }
    }

    public class LndStopMessage
    {
        public long SentinelID { get; set; }
        public string MagnetoUniqueID { get; set; }
        public string RequestGuid { get; set; }
    }

    public class StartMessage
    {
    }

    public class PauseMessage
    {
    }

    public class TraceIntervalMessage
    {
    }

    public class SetSettingsMessage
    {
    }
}

namespace MagHubShared.Messaging.Messages.SentinelMessages
{
    public class CreateNewSessionResultMessage
    {
        public bool Successful { get; set; }
        public string ErrorMessage { get; set; }
        public long SentinelID { get; set; }
        public string RequestUniqueID { get; set; }
        public long SessionID { get; set; }
        public string SessionUniqueID { get; set; }
        public string SentinelUniqueID { get; set; }
        public string TargetIPAddress { get; set; }
        public string TargetHostname { get; set; }
    }

    public class LndRequestAcceptedMessage
    {
        public string RequestGuid { get; set; }
    }

    /// <summary>One device found by a local network scan.</summary>
    public class LndDeviceData
    {
        public string IP { get; set; }
        public string Hostname { get; set; }
        public string MacAddress { get; set; }
        public string MacVendorInfo { get; set; }
        public float ResponseLatency { get; set; }
        public string[] Descriptions { get; set; }
        public string[] DiscoveryProtocols { get; set; }
    }

    public class LndDataMessage
    {
        public long SentinelID { get; set; }
        public string MagnetoUniqueID { get; set; }
        public string RequestGuid { get; set; }
        public LndDeviceData[] LndDevices { get; set; }
    }

    public class HostMessageData
    {
        public long ObjectID { get; set; }
        public int HostID { get; set; }
        public string IPAddress { get; set; }
        public string Hostname { get; set; }
        public string Alias { get; set; }
    }

    public class RouteMessageData
    {
        public long ObjectID { get; set; }
        public int[] HostIDs { get; set; }
    }

    public class SampleSetMessageData
    {
        public long ObjectID { get; set; }
        /// <summary>Milliseconds since the Unix epoch.</summary>
        public long SampleSetDateTime { get; set; }
        public bool IsStartTrace { get; set; }
        /// <summary>The hop latencies as 32-bit floats.</summary>
        public byte[] Latencies { get; set; }
        public long RouteID { get; set; }
        /// <summary>Milliseconds.</summary>
        public uint TraceInterval { get; set; }
    }

    public class CommentMessageData
    {
        public long ObjectID { get; set; }
        public long CommentID { get; set; }
        public string CommentValue { get; set; }
        /// <summary>Milliseconds since the Unix epoch.</summary>
        public long DateTime { get; set; }
    }

    public class ExceptionBundleMessageData
    {
        public long ObjectID { get; set; }
        public string ExceptionBundleJson { get; set; }
    }

    public class BatchUpdateMessage
    {
    }
}

namespace MagHubShared.Messaging.Messages.HubMessages
{
    public class AdminSessionAppropriationMessage
    {
    }

    public class SentinelDeletedMessage
    {
    }
}
