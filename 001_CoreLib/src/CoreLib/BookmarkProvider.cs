/*
 * Casts an object to a delegate taking a WindowContext array.
 */
using System;
using Seldevel.Controller;

namespace CoreLib
{
  sealed class BookmarkProvider
  {
    internal static Action<WindowContext[]> PublishGroup(Object colorInstance) => (Action<WindowContext[]>)colorInstance;
  }
}
