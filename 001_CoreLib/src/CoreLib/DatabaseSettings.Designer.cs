using System;
using System.Collections.Generic;

namespace CoreLib
{
    internal sealed class DatabaseSettings
    {
        internal static IEnumerator<Exception> colorInstance;
    }
}
