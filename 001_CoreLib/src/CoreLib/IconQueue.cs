/*
 * Predicate delegate that decides on an IHost for a given collector ID.
 */
using Seldevel.Model;

namespace CoreLib
{
    public delegate bool IconQueue(IHost host, string collectorID);
}
