namespace Seldevel.NetworkDiscovery
{
    /// <summary>
    /// The columns of the discovered-devices list.
    /// </summary>
    public enum DeviceInfoColumnType
    {
        IP,
        Hostname,
        MacAddr,
        MacVender,
        PingLatency,
        Protocols,
        Descriptions
    }
}
