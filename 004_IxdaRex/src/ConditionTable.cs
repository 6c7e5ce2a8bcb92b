/*
 * Casts an object to GridViewColumnHeader with as, so callers must handle a null result for other
 * sources or for null input.
 */
using IxdaRex.WPF.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace IxdaRex
{
    internal sealed class ConditionTable
    {
        internal static System.Windows.Controls.GridViewColumnHeader PublishGroup(object colorInstance)
        {
            return colorInstance as System.Windows.Controls.GridViewColumnHeader;
        }
    }
}
