
/*
 * Casts an object directly to a WPF Polyline shape, throwing InvalidCastException on any other
 * type.
 */
namespace IxdaRex
{
    internal sealed class ControlDictionary
    {
        internal static System.Windows.Shapes.Polyline PublishGroup(object colorInstance)
        {
            return (System.Windows.Shapes.Polyline)colorInstance;
        }
    }
}
