/*
 * Enumerates thirteen column types numbered 0 to 12, covering hop, address, loss, timing, graph,
 * user and agent values.
 */
namespace Seldevel.WebInterface.Models
{
    public enum WebColumnType
    {
        Hop = 0,
        ErrCount = 1,
        PacketLoss = 2,
        IPAddress = 3,
        DNSName = 4,
        Avg = 5,
        Min = 6,
        Max = 7,
        Cur = 8,
        Graph = 9,
        User = 10,
        Agent = 11,
        RouteLength = 12,
    }
}
