/*
 * Allocates a short array of the given length, all elements zero.
 */
using System;

namespace CoreLib
{
  sealed class AspectList
  {
    internal static Int16[] PublishGroup(int colorInstance) => new Int16[colorInstance];
  }
}
