using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Threading;

namespace IxdaRex.WPF.WpfUtilities
{
    /// <summary>
    /// Items kept under a tag each, added or replaced from any thread; the change is reported on
    /// the dispatcher of the thread that made the list, so views bound to it stay on their thread.
    /// </summary>
    public class ObservableConcurrentTaggedList<TKey, T> : IEnumerable<T>, INotifyCollectionChanged
    {
        private readonly ConcurrentDictionary<TKey, T> items = new ConcurrentDictionary<TKey, T>();
        private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Adds the item under the tag, or replaces the tag's item with what update returns.
        /// </summary>
        public T AddOrUpdate(TKey tag, T item, Func<TKey, T, T> update)
        {
            T replaced = default(T);
            bool added = false;
            var result = items.AddOrUpdate(tag, key => { added = true; return item; }, (key, existing) => { replaced = existing; return update(key, existing); });
            var change = added
                ? new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, result)
                : new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, result, replaced);
            dispatcher.Invoke(() => CollectionChanged?.Invoke(this, change));
            return result;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)items.Values).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
