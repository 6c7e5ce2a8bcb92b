/*
 * Casts an object directly to UIElement; any derived control passes, and other types throw
 * InvalidCastException.
 */
using System.Windows;

namespace IxdaRex
{
    internal sealed class DeviceLoader
    {
        internal static System.Windows.UIElement PublishGroup(object colorInstance)
        {
            return (System.Windows.UIElement)colorInstance;
        }
    }
}
