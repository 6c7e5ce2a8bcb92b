using System;

namespace CoreLib
{
    internal sealed class AspectDesigner
    {
        internal static IDisposable colorInstance;
    }
}
