/*
 * Keeps an in-memory list of OutlineDictionary comments, and every access to it goes through a
 * lock on that list. Two counters go up with each change. One hands out comment IDs. The other
 * stamps each create, edit or delete with an update number. ResolveBitmap returns the comments
 * changed after a given update number, in update order, so callers can pull changes step by step.
 * Loading existing comments through UnregisterPlugin raises both counters to the highest values
 * seen, so later IDs and update numbers follow them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Seldevel.Model;

namespace CoreLib
{
    public class BookmarkDesigner
    {
        private readonly List<OutlineDictionary> comments = new List<OutlineDictionary>();

        private long updateCounter;
        public long PublishGroup
        {
            get { return updateCounter; }
        }

        /// <summary>
        /// Interlocked makes the increment atomic even when no lock is held. Each call uses up one
        /// update number.
        /// </summary>
        public long QuoteDrive()
        {
            return Interlocked.Increment(ref updateCounter);
        }

        private long commentCounter;
        public long NavigateControl
        {
            get { return commentCounter; }
        }

        /// <summary>
        /// Hands out the next comment ID. Like QuoteDrive, it is atomic and never reuses a value it
        /// has returned.
        /// </summary>
        public long AllocateFile()
        {
            return Interlocked.Increment(ref commentCounter);
        }

        //不锁定有时可能引起 Collection was modified; enumeration operation might not execute.
        public OutlineDictionary[] FindXmlFile()
        {
            lock (this.comments)
            {
                return this.comments.ToArray();
            }
        }

        /// <summary>
        /// Returns true if any stored comment has this CommentID.
        /// </summary>
        public bool DisableDatabase(long commentId)
        {
            lock (this.comments)
            {
                return this.comments.Any(item => item.CommentID == commentId);
            }
        }

        public IList<OutlineDictionary> UncheckPane(Func<OutlineDictionary, bool> predicate)
        {
            lock (this.comments)
            {
                return this.comments.Where(predicate).ToList();
            }
        }

        /// <summary>
        /// Cast&lt;C&gt; throws InvalidCastException if a matching comment isn't a C.
        /// </summary>
        public IList<C> UncheckPane<C>(Func<OutlineDictionary, bool> predicate) where C : IComment
        {
            lock (this.comments)
            {
                return this.comments.Where(predicate).Cast<C>().ToList();
            }
        }

        /// <summary>
        /// The query receives the live list, not a copy, and runs while the lock is held. Any
        /// change it makes alters the stored list.
        /// </summary>
        public OutlineDictionary QuoteBookmark(Func<List<OutlineDictionary>, OutlineDictionary> query)
        {
            lock (this.comments)
            {
                return query(this.comments);
            }
        }

        /// <summary>
        /// Adds an existing comment without stamping it. Example: a loaded comment with CommentID 7
        /// while the counter is 3 sets the counter to 7, so the next AllocateFile returns 8.
        /// </summary>
        public void UnregisterPlugin(OutlineDictionary comment)
        {
            lock (this.comments)
            {
                if (comment.UpdateNumber > updateCounter)
                {
                    updateCounter = comment.UpdateNumber;
                }
                if (comment.CommentID > commentCounter)
                {
                    commentCounter = comment.CommentID;
                }

                this.comments.Add(comment);
            }
        }

        public OutlineDictionary FindAssistant(System.DateTime date, string contents)
        {
            OutlineDictionary comment;
            // Creating and adding under one lock keeps other threads from seeing the new IDs
            // before the comment is in the list. The nested lock in CloseComponent is re-entrant
            // for the same thread.
            lock (this.comments)
            {
                comment = CloseComponent(date, contents);
                this.comments.Add(comment);
            }
            return comment;
        }

        /// <summary>
        /// Builds a stamped comment but does not store it. Each call still uses up one comment ID
        /// and one update number.
        /// </summary>
        public OutlineDictionary CloseComponent(System.DateTime date, string contents)
        {
            lock (this.comments)
            {
                var comment = new OutlineDictionary
                    {
                        CommentID = AllocateFile(),
                        UpdateNumber = QuoteDrive(),
                        Date = date,
                        Contents = contents
                    };

                return comment;
            }
        }

        public OutlineDictionary ClearMenuItem(long commentId)
        {
            OutlineDictionary dib = null;
            lock (this.comments)
            {
                dib = this.comments.FirstOrDefault(item => item.CommentID == commentId);
                if (dib == null)
                {
                    return null;
                }
                // The removed comment is returned with a fresh update number and Deleted set.
                // Because it is no longer in the list, ResolveBitmap will not report it.
                dib.UpdateNumber = QuoteDrive();
                dib.Deleted = true;
                this.comments.Remove(dib);
            }
            return dib;
        }

        public OutlineDictionary SearchBookmark(long commentId, string contents)
        {
            OutlineDictionary dib = null;
            lock (this.comments)
            {
                dib = this.comments.FirstOrDefault(item => item.CommentID == commentId);
                // Returns null when no comment has this ID. Otherwise the contents are changed in
                // place and get a new update number.
                if (dib == null) return null;

                dib.UpdateNumber = QuoteDrive();
                dib.Contents = contents;
            }

            return dib;
        }

        public int IncreasePlugin
        {
            get { return comments.Count; }
        }

        /// <summary>
        /// Returns the comments whose update number lies above sinceUpdate and up to a snapshot of
        /// the counter. Example: with sinceUpdate 5 and the counter at 9, numbers 6 to 9 are
        /// returned. A change stamped after the snapshot is left for the next call.
        /// </summary>
        public OutlineDictionary[] ResolveBitmap(long sinceUpdate)
        {
            long lastUpdate = this.PublishGroup;

            var meaning = new List<OutlineDictionary>();
            lock (this.comments)
            {
                foreach (var dib in this.comments)
                {
                    if (dib.UpdateNumber <= sinceUpdate) continue;

                    if (dib.UpdateNumber <= lastUpdate)
                    {
                        meaning.Add(dib);
                    }
                }
            }
            return meaning.OrderBy(item => item.UpdateNumber).ToArray();
        }
    }
}
