/*
 * Casts an object directly to the WPF shape Path; the name is fully qualified because both
 * System.IO and System.Windows.Shapes are imported and each declares a Path.
 */
using NLog;
using System.IO;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace IxdaRex
{
    internal sealed class ConfigContext
    {
        internal static System.Windows.Shapes.Path PublishGroup(object colorInstance)
        {
            return (System.Windows.Shapes.Path)colorInstance;
        }
    }
}
