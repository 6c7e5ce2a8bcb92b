/*
 * Views an object as DBNull, giving null unless it is DBNull.Value.
 */
using System;

namespace CoreLib
{
  sealed class ConnectionToken
  {
    internal static DBNull PublishGroup(Object colorInstance) => colorInstance as DBNull;
  }
}
