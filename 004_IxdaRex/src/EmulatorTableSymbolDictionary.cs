/*
 * Casts an object to ButtonBase with as, so buttons, toggle buttons and radio buttons match, and
 * other objects give null.
 */
namespace IxdaRex
{
    internal sealed class EmulatorTableSymbolDictionary
    {
        internal static System.Windows.Controls.Primitives.ButtonBase PublishGroup(object colorInstance)
        {
            return colorInstance as System.Windows.Controls.Primitives.ButtonBase;
        }
    }
}
