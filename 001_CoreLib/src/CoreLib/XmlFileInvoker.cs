/*
 * Returns the RuntimeTypeHandle of uint via typeof, taking no input or state.
 */
using System;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;

namespace CoreLib
{
    internal sealed class XmlFileInvoker
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(uint).TypeHandle;
        }
    }
}
