/*
 * Exception pairing a title with its message; PageProvider.Parse throws it on rejected host text.
 */
using System;

namespace CoreLib
{
    public class DiskHelper : Exception
    {
        public DiskHelper(string title, string message)
            : base(message)
        {
            Title = title;
        }

        public string Title { get; private set; }
    }
}
