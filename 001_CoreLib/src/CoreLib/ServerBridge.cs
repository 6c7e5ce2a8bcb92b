/*
 * Declares ServerFactory, a disposable contract with one cancellable async call that takes two IP
 * addresses, bytes and a buffer, plus a static IImageCanvas slot.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using NGraphics;

namespace CoreLib;

internal sealed class ServerEditor
{
    internal static IImageCanvas colorInstance;
}

public interface ServerFactory : IDisposable
{
    Task<GroupLoader> PublishGroup(IPAddress colorInstance, IPAddress nextAddress, byte rootNode, byte nameAvailable, int queryHandle, byte[] versionHeader, CancellationToken lastNode);
}
