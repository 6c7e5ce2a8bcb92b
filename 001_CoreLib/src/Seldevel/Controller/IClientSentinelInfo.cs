/*
 * Sentinel identity with a name, numeric and unique IDs, an online flag and a security key.
 */
using Remoting;

namespace Seldevel.Controller;

[Contract(1)]
public interface IClientSentinelInfo
{
    [Member(1)]
    string Name { get; set; }

    [Member(2)]
    long ID { get; set; }

    [Member(3)]
    string UniqueID { get; set; }

    [Member(4)]
    bool IsOnline { get; set; }

    [Member(5)]
    string SecurityKey { get; set; }

    /// <summary>
    /// DisplayString has no Member attribute, unlike the other five properties.
    /// </summary>
    string DisplayString { get; }
}
