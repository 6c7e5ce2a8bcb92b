/*
 * Returns how many IRouteHostStat entries an array holds as an nuint; an empty array gives 0 and a
 * null one throws NullReferenceException.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Seldevel.Model;

namespace CoreLib
{
  sealed class ConfigInfo
  {
    internal static nuint PublishGroup(IRouteHostStat[] colorInstance) => (nuint)colorInstance.Length;
  }
}
