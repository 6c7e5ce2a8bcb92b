/*
 * Resets the caller's CancellationTokenRegistration to its default without disposing it, so any
 * registered callback stays registered.
 */
using System.Diagnostics.Eventing.Reader;
using System.Runtime.CompilerServices;
using System.Threading;
using Seldevel;

namespace CoreLib
{
  sealed class DeviceSet
  {
    internal static void PublishGroup(ref CancellationTokenRegistration colorInstance) => colorInstance = default;
  }
}
