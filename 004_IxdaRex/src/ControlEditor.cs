/*
 * Casts an object to a Storyboard with as, yielding null when the argument is not one.
 */
namespace IxdaRex
{
    internal sealed class ControlEditor
    {
        internal static System.Windows.Media.Animation.Storyboard PublishGroup(object colorInstance)
        {
            return colorInstance as System.Windows.Media.Animation.Storyboard;
        }
    }
}
