/*
 * Views an object as an object array; array covariance means a string[] also qualifies.
 */
using System;

namespace CoreLib
{
  sealed class DatabaseService
  {
    internal static Object[] PublishGroup(Object colorInstance) =>colorInstance as Object[];
  }
}
