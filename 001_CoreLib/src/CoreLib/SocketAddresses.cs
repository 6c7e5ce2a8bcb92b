using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace CoreLib
{
    /// <summary>
    /// A Winsock IPv4 socket address (sockaddr_in). colorInstance is its size in bytes, passed by
    /// reference as the native address length.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct StubType : MenuService
    {
        public static int colorInstance = Marshal.SizeOf<StubType>();

        short family;
        ushort port;
        uint address;
        ulong zero;

        public StubType(IPAddress ip, ushort port = 0)
        {
            family = (short)AddressFamily.InterNetwork;
            this.port = (ushort)IPAddress.HostToNetworkOrder((short)port);
            address = BitConverter.ToUInt32(ip.GetAddressBytes(), 0);
            zero = 0;
        }

        public IPAddress PublishGroup() => new IPAddress(address);

        public ushort QuoteDrive() => (ushort)IPAddress.NetworkToHostOrder((short)port);
    }

    /// <summary>A Winsock IPv6 socket address (sockaddr_in6).</summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct AspectTree : MenuService
    {
        public static int colorInstance = Marshal.SizeOf<AspectTree>();

        short family;
        ushort port;
        uint flowInfo;
        fixed byte address[16];
        uint scopeID;

        public AspectTree(IPAddress ip, ushort port = 0)
        {
            family = (short)AddressFamily.InterNetworkV6;
            this.port = (ushort)IPAddress.HostToNetworkOrder((short)port);
            flowInfo = 0;
            scopeID = (uint)ip.ScopeId;
            var bytes = ip.GetAddressBytes();
            for (int i = 0; i < 16; i++)
                address[i] = bytes[i];
        }

        public IPAddress PublishGroup()
        {
            var bytes = new byte[16];
            for (int i = 0; i < 16; i++)
                bytes[i] = address[i];
            return new IPAddress(bytes, scopeID);
        }

        public ushort QuoteDrive() => (ushort)IPAddress.NetworkToHostOrder((short)port);
    }

    /// <summary>A BSD libc IPv4 socket address: a length byte, then the family byte.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ConnectionSet : MenuService
    {
        public static int colorInstance = Marshal.SizeOf<ConnectionSet>();

        byte length;
        byte family;
        ushort port;
        uint address;
        ulong zero;

        public ConnectionSet(IPAddress ip, ushort port = 0)
        {
            length = (byte)colorInstance;
            family = (byte)AddressFamily.InterNetwork;
            this.port = (ushort)IPAddress.HostToNetworkOrder((short)port);
            address = BitConverter.ToUInt32(ip.GetAddressBytes(), 0);
            zero = 0;
        }

        public IPAddress PublishGroup() => new IPAddress(address);

        public ushort QuoteDrive() => (ushort)IPAddress.NetworkToHostOrder((short)port);
    }

    /// <summary>A BSD libc IPv6 socket address, whose family number is 30.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct DatabaseFactory : MenuService
    {
        public static int colorInstance = Marshal.SizeOf<DatabaseFactory>();

        byte length;
        byte family;
        ushort port;
        uint flowInfo;
        fixed byte address[16];
        uint scopeID;

        public DatabaseFactory(IPAddress ip, ushort port = 0)
        {
            length = (byte)colorInstance;
            family = 30;
            this.port = (ushort)IPAddress.HostToNetworkOrder((short)port);
            flowInfo = 0;
            scopeID = (uint)ip.ScopeId;
            var bytes = ip.GetAddressBytes();
            for (int i = 0; i < 16; i++)
                address[i] = bytes[i];
        }

        public IPAddress PublishGroup()
        {
            var bytes = new byte[16];
            for (int i = 0; i < 16; i++)
                bytes[i] = address[i];
            return new IPAddress(bytes, scopeID);
        }

        public ushort QuoteDrive() => (ushort)IPAddress.NetworkToHostOrder((short)port);
    }
}
