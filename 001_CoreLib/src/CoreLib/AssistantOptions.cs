/*
 * Orders BookmarkEventArgs by their ln values using a chain of DirectoryStack comparers, and the
 * first nonzero result decides. When nextAddress is false the arguments are swapped, which
 * reverses the order.
 */
using System.Collections.Generic;


namespace CoreLib
{
    public class AssistantOptions : IComparer<BookmarkEventArgs>
    {
        private readonly IEnumerable<IComparer<DirectoryStack>> comparers;
        private bool nextAddress;

        public AssistantOptions(IEnumerable<IComparer<DirectoryStack>> comparers, bool nextAddress)
        {
            this.comparers = comparers;
            this.nextAddress = nextAddress;
        }

        public int Compare(BookmarkEventArgs a, BookmarkEventArgs b)
        {
            var result = 0;
            foreach (var comparer in comparers)
            {
                if (nextAddress)
                    result = comparer.Compare(a?.ln, b?.ln);
                else
                    result = comparer.Compare(b?.ln, a?.ln);

                // A tie moves on to the next comparer, and with all ties or no comparers the
                // result stays 0.
                if (result != 0)
                    break;
            }
            return result;
        }
    }
}
