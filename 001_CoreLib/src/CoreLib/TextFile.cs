/*
 * Returns the RuntimeTypeHandle of the array type object[] via typeof, with no input or state.
 */
using System;
using System.Runtime.CompilerServices;
using Seldevel.ExceptionManagement;
using Seldevel.Model;
using Seldevel.Settings;

namespace CoreLib
{
    internal sealed class TextFile
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(Object[]).TypeHandle;
        }
    }
}
