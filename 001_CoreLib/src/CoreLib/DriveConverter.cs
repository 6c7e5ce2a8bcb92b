/*
 * Supplies the runtime type handle of the static LINQ Enumerable class.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace CoreLib
{
  sealed class DriveConverter
  {
    internal static RuntimeTypeHandle PublishGroup()=> typeof(Enumerable).TypeHandle;
  }
}
