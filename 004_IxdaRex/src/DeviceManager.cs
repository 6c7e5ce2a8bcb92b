/*
 * Allocates an object array of the given length, with every slot null.
 */
using System.Windows;

namespace IxdaRex
{
    internal sealed class DeviceManager
    {
        internal static object[] PublishGroup(int colorInstance) {
            return new object[colorInstance];
        }
    }
}
