/*
 * Returns an ISquadSummary array's length as nuint.
 */
using System;
using Seldevel.Persistence;

namespace CoreLib
{
  sealed class DirectoryToken
  {
    internal static nuint PublishGroup(ISquadSummary[] colorInstance) =>(nuint)colorInstance.Length;
  }
}
