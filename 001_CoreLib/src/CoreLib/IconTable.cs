using System;

namespace CoreLib
{
    internal sealed class IconTable
    {
        /// <summary>
        /// The payload of an echo request: size bytes (none when size is not positive), starting
        /// with the cargo and filled with zeros after it.
        /// </summary>
        internal static byte[] QuoteDrive(int size, byte[] cargo)
        {
            var payload = new byte[Math.Max(0, size)];
            if (cargo != null)
                Buffer.BlockCopy(cargo, 0, payload, 0, Math.Min(cargo.Length, payload.Length));
            return payload;
        }
    }
}
