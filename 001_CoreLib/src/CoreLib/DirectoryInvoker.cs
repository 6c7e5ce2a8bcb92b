/*
 * Views an object as MenuSite, or null when it is another type.
 */
using Seldevel.Persistence;
using System;

namespace CoreLib
{
  sealed class DirectoryInvoker
  {
    internal static MenuSite PublishGroup(Object colorInstance) => colorInstance as MenuSite;
  }
}
