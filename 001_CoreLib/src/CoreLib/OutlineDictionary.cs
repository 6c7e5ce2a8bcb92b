/*
 * Holds one comment as a plain data record. BookmarkDesigner relies on CommentID to find the
 * comment, UpdateNumber to order changes and Deleted to mark removal.
 */
using System;
using Remoting;
using Seldevel.Model;

namespace CoreLib
{
    [ConstructClass(ConstructType.Public)]
    public class OutlineDictionary : IComment
    {
        private int dbId;
        public int DbID
        {
            get { return dbId; }
            set { dbId = value; }
        }

        private long commentId;
        public long CommentID
        {
            get { return commentId; }
            set { commentId = value; }
        }

        private DateTime date;
        public DateTime Date
        {
            get { return date; }
            set { date = value; }
        }

        private string contents;
        public string Contents
        {
            get { return contents; }
            set { contents = value; }
        }

        private long updateNumber;
        public long UpdateNumber
        {
            get { return updateNumber; }
            set { updateNumber = value; }
        }

        private bool deleted;
        public bool Deleted
        {
            get { return deleted; }
            set { deleted = value; }
        }

        public OutlineDictionary()
        {
        }

        public OutlineDictionary(DateTime date, string contents)
        {
            this.Date = date;
            this.Contents = contents;
        }

        /// <summary>
        /// Copies DbID, Date, Contents and CommentID from any IComment. UpdateNumber and Deleted
        /// keep their defaults of 0 and false, so a copy needs stamping before ResolveBitmap can
        /// report it.
        /// </summary>
        public OutlineDictionary(IComment comment)
        {
            this.DbID = comment.DbID;
            this.Date = comment.Date;
            this.Contents = comment.Contents;
            this.CommentID = comment.CommentID;
        }
    }
}
