/*
 * Returns the RuntimeTypeHandle of the fully qualified WPF CheckBox type, obtained through typeof.
 */
using System;

namespace IxdaRex
{
    internal sealed class ResourceListSymbolDictionary
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(System.Windows.Controls.CheckBox).TypeHandle;
        }
    }
}
