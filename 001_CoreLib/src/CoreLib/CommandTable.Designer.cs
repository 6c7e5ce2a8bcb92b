using Jint;
using System;

namespace CoreLib
{
    internal sealed class CommandTable
    {
        internal static Type colorInstance;
    }
}
