
/*
 * Returns the RuntimeTypeHandle for bool from typeof; it takes no input and gives the same handle
 * on every call.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class QueueInvoker
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(bool).TypeHandle;
        }
    }
}
