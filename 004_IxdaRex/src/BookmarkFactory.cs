/*
 * Holds one migration entry per option, and picks the section object of a requested type out of a
 * mixed sequence.
 */
using System.Collections.Generic;
using System.Linq;

namespace IxdaRex
{
    public class MenuItemSet
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public ConnectionContext Level { get; set; }
        public bool Ignored { get; set; }
        public string Link { get; set; }
    }

    public static class BookmarkFactory
    {
        /// <summary>
        /// OfType skips nulls and other types, so this is the first T in order, or null when there
        /// is none.
        /// </summary>
        public static T PublishGroup<T>(this IEnumerable<ClientSet> a) where T : ClientSet
        {
            return a.OfType<T>().FirstOrDefault();
        }
    }
}
