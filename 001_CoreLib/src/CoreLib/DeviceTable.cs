/*
 * Resets the caller's NGraphics Size to its default value through the reference.
 */
using NGraphics;

namespace CoreLib
{
  sealed class DeviceTable
  {
    internal static void PublishGroup(ref Size colorInstance) => colorInstance = default;
  }
}
