/*
 * Views an object as an Exception, yielding null for null input and for non-exceptions.
 */
using System;

namespace CoreLib
{
  sealed class BitmapInvoker
  {
    internal static Exception PublishGroup(Object colorInstance) => colorInstance as Exception;
  }
}
