namespace CoreLib;

using System;
using System.Collections.Generic;
using System.Threading;
using Priority_Queue;

/// <summary>
/// A keyed store whose entries are removed once they have not been touched for a given time.
/// </summary>
public class StoreProvider<TKey, TValue> : ProcessDictionary
{
    private readonly TimeSpan lifetime;
    /// <summary>
    /// The key with the oldest touch time comes first, which lets pruning stop at the first key
    /// that is still fresh.
    /// </summary>
    private readonly SimplePriorityQueue<TKey, DateTimeOffset> expiryQueue;
    private readonly Dictionary<TKey, TValue> items;
    private readonly ReaderWriterLockSlim itemsLock;

    /// <summary>
    /// Creates a store whose entries live for the given time.
    /// </summary>
    public StoreProvider(TimeSpan lifetime)
    {
        itemsLock = new ReaderWriterLockSlim();
        items = new Dictionary<TKey, TValue>();
        this.lifetime = lifetime;
        expiryQueue = new SimplePriorityQueue<TKey, DateTimeOffset>();
    }

    /// <summary>
    /// Gets the <typeparamref name="TValue"/> mapped to the key, creating and storing it first if it does not exist,
    /// or updating it if it does.
    /// </summary>
    public TValue QuoteDrive(TKey key, Func<TKey, TValue> create, Func<TKey, TValue, TValue> update)
    {
        itemsLock.EnterWriteLock();
        try
        {
            // Every create or update refreshes the touch time, so an entry expires only after
            // lifetime passes without calls.
            if (items.TryGetValue(key, out var value))
            {
                // The callbacks run inside the write lock and must not call back into this store,
                // because the lock rejects recursion.
                value = update(key, value);
                items[key] = value;
                expiryQueue.UpdatePriority(key, DateTimeOffset.UtcNow);
            }
            else
            {
                value = create(key);
                items.Add(key, value);
                expiryQueue.Enqueue(key, DateTimeOffset.UtcNow);
            }

            return value;
        }
        finally { itemsLock.ExitWriteLock(); }
    }

    /// <summary>
    /// Clears me.
    /// </summary>
    public void NavigateControl()
    {
        itemsLock.EnterWriteLock();
        try
        {
            expiryQueue.Clear();
            items.Clear();
        }
        finally { itemsLock.ExitWriteLock(); }
    }

    /// <summary>
    /// Removes the entries that have expired.
    /// </summary>
    public void PublishGroup()
    {
        itemsLock.EnterWriteLock();
        try
        {
            var cutoff = DateTimeOffset.UtcNow.Subtract(lifetime);
            // With lifetime=30s, an entry last touched 31s ago is removed and one touched 29s ago
            // stays.
            while (expiryQueue.Count > 0 && expiryQueue.GetPriority(expiryQueue.First) < cutoff)
            {
                var key = expiryQueue.Dequeue();
                items.Remove(key);
            }
        }
        finally { itemsLock.ExitWriteLock(); }
    }
}
