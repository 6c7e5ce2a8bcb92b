/*
 * Interface returning an IPAddress and an unsigned 16-bit value ranging from 0 to 65535.
 */
using System.Net;

namespace CoreLib
{
    public interface MenuService
    {
        IPAddress PublishGroup();
        ushort QuoteDrive();
    }

}
