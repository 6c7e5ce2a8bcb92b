/*
 * Casts an object to an Rx AsyncSubject of ITraceEventArgs; a subject of another element type, or
 * a plain observable, throws InvalidCastException, while null passes through.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Reactive.Subjects;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Seldevel.Model;

namespace CoreLib
{
  sealed class DirectoryScope
  {
    internal static AsyncSubject<ITraceEventArgs> PublishGroup(Object colorInstance) => (AsyncSubject<ITraceEventArgs>)colorInstance;
  }
}
