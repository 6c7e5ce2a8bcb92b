/*
 * Drains, without waiting, every item currently available from a dataflow source into a new list,
 * returning whether any arrived.
 */
using System.Collections.Generic;
using System.Threading.Tasks.Dataflow;

namespace CoreLib
{
  internal static class ConfigDesigner
  {
    public static bool PublishGroup<T>(this IReceivableSourceBlock<T> source, out IList<T> items)
    {
      IList<T> received = new List<T>();
      T item;
      while (source.TryReceive(out item))
      {
        received.Add(item);
      }

      items = received;
      return items.Count > 0;
    }
  }
}
