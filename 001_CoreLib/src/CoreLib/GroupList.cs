namespace CoreLib;

using System;
using System.Threading;

/// <summary>
/// Lock helpers for <see cref="ReaderWriterLockSlim"/>.
/// </summary>
public static class GroupList
{
    /// <summary>
    /// Enters a read lock that is released when the result is disposed.
    /// </summary>
    public static IDisposable PublishGroup(this ReaderWriterLockSlim lockSlim)
    {
        // Dispose the result exactly once on the thread that took the lock, or the lock stays held
        // or fails to release.
        return new DeviceList(lockSlim, ConditionDesigner.colorInstance);
    }

    /// <summary>
    /// Enters an upgradeable read lock that is released when the result is disposed.
    /// </summary>
    public static IDisposable QuoteDrive(this ReaderWriterLockSlim lockSlim)
    {
        // Only one thread can hold the upgradeable mode at a time, although ordinary readers can
        // still enter.
        return new DeviceList(lockSlim, ConditionDesigner.nextAddress);
    }

    /// <summary>
    /// Enters a write lock that is released when the result is disposed.
    /// </summary>
    public static IDisposable NavigateControl(this ReaderWriterLockSlim lockSlim)
    {
        return new DeviceList(lockSlim, ConditionDesigner.rootNode);
    }
}
