/*
 * Yields the elements of an IList<T> in reverse without copying the list, using one of two
 * hand-written iterator classes: arrays are read through Array.GetValue and other lists through
 * their indexer. Each class serves as both the enumerable and its enumerator, driven by a state
 * field: -2 means not yet enumerated, 0 ready to start, 1 having yielded an element, and -1
 * finished. GetEnumerator returns the same object the first time it is called on the creating
 * thread and a fresh one otherwise, so separate foreach loops never share a position. The last
 * index is read on the first MoveNext, not when PublishGroup is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Utils
{
    public static class SolutionTreeSymbolDictionary
    {
        /// <summary>
        /// Enumerates an array or a list from its last element to its first.
        /// </summary>
        public static IEnumerable<T> PublishGroup<T>(IList<T> source)
        {
            // A null source fails the Array test and goes to the list iterator, which throws
            // NullReferenceException on its first MoveNext.
            if (source is Array array)
                return new ReverseArrayIterator<T>(-2) { source = array };
            return new ReverseListIterator<T>(-2) { source = source };
        }

        private sealed class ReverseArrayIterator<T> : IEnumerable<T>, IEnumerator<T>
        {
            private int state;
            private T current;
            /// <summary>
            /// Records the thread that built the object; only that thread may reuse the object as
            /// its own enumerator.
            /// </summary>
            private int initialThreadId;
            private Array array;
            /// <summary>
            /// PublishGroup sets this field, and each enumerator copies it into array, so a freshly
            /// created enumerator still reads the same source.
            /// </summary>
            public Array source;

            private int index;

            public ReverseArrayIterator(int state)
            {
                this.state = state;
                initialThreadId = Environment.CurrentManagedThreadId;
            }

            T System.Collections.Generic.IEnumerator<T>.Current => current;
            object System.Collections.IEnumerator.Current => current;

            IEnumerator<T> System.Collections.Generic.IEnumerable<T>.GetEnumerator()

            {
                ReverseArrayIterator<T> iterator;
                // The object is reused only once and only on the creating thread; a second
                // foreach, or a call from another thread, gets a new iterator starting at state 0.
                if (state == -2 && initialThreadId == Environment.CurrentManagedThreadId)
                {
                    state = 0;
                    iterator = this;
                }
                else
                {
                    iterator = new ReverseArrayIterator<T>(0);
                }

                iterator.array = source;
                return iterator;
            }

            bool System.Collections.IEnumerator.MoveNext()
            {
                switch (state)
                {
                    case 0:
                        state = -1;
                        // The first call starts at the last index: a length of 3 gives index 2 and
                        // yields elements 2, 1 and 0, while a length of 0 gives -1 and ends at
                        // once.
                        index = array.Length - 1;
                        break;
                    case 1:
                        // State is set to -1 before the bounds test, so the iterator stays
                        // finished when no element remains.
                        state = -1;
                        index--;
                        break;
                    // State -1, or -2 when MoveNext runs before GetEnumerator, ends the
                    // enumeration.
                    default:
                        return false;
                }

                if (index >= 0)
                {
                    // GetValue returns the element as an object, and the cast converts it back to
                    // T.
                    current = (T) array.GetValue(index);
                    state = 1;
                    return true;
                }

                return false;
            }

            void System.Collections.IEnumerator.Reset()

            {
                // To restart, call GetEnumerator again; the state is no longer -2, so it returns a
                // new iterator.
                throw new NotSupportedException();
            }

            IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return ((IEnumerable<T>) this).GetEnumerator();
            }

            void IDisposable.Dispose()
            {
            }
        }

        private sealed class ReverseListIterator<T> : IEnumerable<T>, IEnumerator<T>
        {
            private int state;

            private T current;
            private int initialThreadId;
            private IList<T> list;

            public IList<T> source;

            private int index;

            public ReverseListIterator(int state)
            {
                this.state = state;
                initialThreadId = Environment.CurrentManagedThreadId;
            }

            T System.Collections.Generic.IEnumerator<T>.Current => current;
            object System.Collections.IEnumerator.Current => current;

            IEnumerator<T> System.Collections.Generic.IEnumerable<T>.GetEnumerator()
            {
                ReverseListIterator<T> iterator;
                if (state == -2 && initialThreadId == Environment.CurrentManagedThreadId)
                {
                    state = 0;
                    iterator = this;
                }
                else
                {
                    iterator = new ReverseListIterator<T>(0);
                }

                iterator.list = source;
                return iterator;
            }

            bool System.Collections.IEnumerator.MoveNext()
            {
                switch (state)
                {
                    case 0:
                        state = -1;
                        // Count is read here, on the first MoveNext, so items added or removed
                        // before enumeration starts are included.
                        index = list.Count - 1;
                        break;
                    case 1:
                        state = -1;
                        index--;
                        break;
                    default:
                        return false;
                }

                if (index >= 0)
                {
                    current = list[index];
                    state = 1;
                    return true;
                }

                return false;
            }

            void System.Collections.IEnumerator.Reset()
            {
                throw new NotSupportedException();
            }

            IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return ((IEnumerable<T>) this).GetEnumerator();
            }

            void IDisposable.Dispose()
            {
            }
        }
    }
}
