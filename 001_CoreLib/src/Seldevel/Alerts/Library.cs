namespace Seldevel.Alerts
{
    /// <summary>
    /// The kinds of file an alert action can attach.
    /// </summary>
    public static class Library
    {
        public const string ALERT_ATTACHMENT_TRACEROUTEREPORT = "TracerouteReport";
        public const string ALERT_ATTACHMENT_TRACEROUTE = "Traceroute";
        public const string ALERT_ATTACHMENT_PING = "Ping";
        public const string ALERT_ATTACHMENT_WEBCHECK = "WebCheck";
    }
}
