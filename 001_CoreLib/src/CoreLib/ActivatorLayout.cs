using System;

namespace CoreLib
{
    internal sealed class ActivatorLayout
    {
        /// <summary>
        /// The handle of the type a scripted statistic yields: a number or a text, so object.
        /// </summary>
        internal static RuntimeTypeHandle PublishGroup() => typeof(object).TypeHandle;
    }
}
