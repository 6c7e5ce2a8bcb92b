using System;

namespace CoreLib
{
    public sealed class IconTable
    {
        /// <summary>
        /// The payload of an echo request: size bytes (none when size is not positive), starting
        /// with the cargo and filled with zeros after it.
        /// </summary>
        public static byte[] QuoteDrive(int size, byte[] cargo)
        {
            var payload = new byte[Math.Max(0, size)];
            if (cargo != null)
                Buffer.BlockCopy(cargo, 0, payload, 0, Math.Min(cargo.Length, payload.Length));
            return payload;
        }

        /// <summary>
        /// The interface's first unicast address of the family; null when it has none.
        /// </summary>
        public static System.Net.IPAddress PublishGroup(System.Net.NetworkInformation.NetworkInterface networkInterface, System.Net.Sockets.AddressFamily addressFamily)
        {
            foreach (var address in networkInterface.GetIPProperties().UnicastAddresses)
            {
                if (address.Address.AddressFamily == addressFamily)
                    return address.Address;
            }
            return null;
        }
    }
}
