/*
 * Returns the RuntimeTypeHandle of System.Exception via typeof, with no input.
 */
using System;

namespace CoreLib
{
    internal sealed class TemplateScope
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(Exception).TypeHandle;
        }
    }
}
