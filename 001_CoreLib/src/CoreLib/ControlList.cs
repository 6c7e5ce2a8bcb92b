/*
 * Disposable interface mapping an IPAddress and a boolean flag to an array of strings.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using Seldevel.Licensing;
using Seldevel.Model;

namespace CoreLib
{
    public interface ControlList : IDisposable
    {
        string[] PublishGroup(IPAddress colorInstance, bool nextAddress);
    }
}
