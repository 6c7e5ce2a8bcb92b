/*
 * Casts an object directly to ImageSource; other types throw InvalidCastException, and null stays
 * null.
 */
namespace IxdaRex
{
    internal sealed class ConditionList
    {
        internal static System.Windows.Media.ImageSource PublishGroup(object colorInstance)
        {
            return (System.Windows.Media.ImageSource)colorInstance;
        }
    }
}
