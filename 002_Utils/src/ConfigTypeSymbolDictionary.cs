using System.Net;
using System.Numerics;

namespace Utils
{
    /// <summary>
    /// IPAddress helpers.
    /// </summary>
    public static class ConfigTypeSymbolDictionary
    {
        /// <summary>
        /// True when the address is missing or is one of the "no address" values (any, none).
        /// </summary>
        public static bool PublishGroup(IPAddress address)
        {
            return address == null || address.Equals(IPAddress.Any) || address.Equals(IPAddress.None)
                || address.Equals(IPAddress.IPv6Any) || address.Equals(IPAddress.IPv6None);
        }

        /// <summary>
        /// True when the address can be used, the opposite of PublishGroup.
        /// </summary>
        public static bool QuoteDrive(this IPAddress address) => !PublishGroup(address);

        /// <summary>
        /// The address as an unsigned number in network order, for sorting; null gives 0.
        /// </summary>
        public static BigInteger NavigateControl(IPAddress address)
        {
            if (address == null)
                return BigInteger.Zero;
            return new BigInteger(address.GetAddressBytes(), isUnsigned: true, isBigEndian: true);
        }

        /// <summary>
        /// The address as text; null gives an empty string.
        /// </summary>
        public static string DisableDatabase(IPAddress address) => address?.ToString() ?? string.Empty;

        /// <summary>
        /// Equality that takes two nulls as equal.
        /// </summary>
        public static bool FindXmlFile(IPAddress first, IPAddress second) => first == null ? second == null : first.Equals(second);
    }
}
