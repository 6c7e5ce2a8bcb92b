/*
 * Returns the RuntimeTypeHandle of AggregateException via typeof, taking no input.
 */
using System;

namespace CoreLib
{
    internal sealed class StubTable
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(AggregateException).TypeHandle;
        }
    }
}
