namespace CoreLib;

using System;
using System.Threading;

/// <summary>
/// Holds a lock on a <see cref="ReaderWriterLockSlim"/> until disposed.
/// </summary>
public class DeviceList : IDisposable
{
    private readonly ReaderWriterLockSlim lockSlim;
    private readonly ConditionDesigner mode;

    /// <summary>
    /// Enters the lock in the given mode.
    /// </summary>
    public DeviceList(ReaderWriterLockSlim lockSlim, ConditionDesigner mode)
    {
        // The mode is kept so that Dispose exits the same kind of lock it entered.
        this.lockSlim = lockSlim;
        this.mode = mode;
        // Any mode outside the three cases enters no lock, and Dispose then exits none.
        switch (this.mode)
        {
            case ConditionDesigner.colorInstance:
                this.lockSlim.EnterReadLock();
                break;
            case ConditionDesigner.nextAddress:
                this.lockSlim.EnterUpgradeableReadLock();
                break;
            case ConditionDesigner.rootNode:
                this.lockSlim.EnterWriteLock();
                break;
        }
    }

    /// <summary>
    /// Releases the lock.
    /// </summary>
    public void Dispose()
    {
        PublishGroup(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Releases the lock when disposing.
    /// </summary>
    protected virtual void PublishGroup(bool disposing)
    {
        // Locks are released only from Dispose, because a finalizer runs on another thread that
        // does not own the lock.
        if (disposing)
        {
            switch (mode)
            {
                case ConditionDesigner.colorInstance:
                    lockSlim.ExitReadLock();
                    break;
                case ConditionDesigner.nextAddress:
                    lockSlim.ExitUpgradeableReadLock();
                    break;
                case ConditionDesigner.rootNode:
                    lockSlim.ExitWriteLock();
                    break;
            }
        }
    }
}
