/*
 * Returns the RuntimeTypeHandle for the DateTime struct, obtained through typeof without any
 * argument or state.
 */
using System;
using System.Diagnostics.Contracts;
using System.Runtime.CompilerServices;
using Seldevel.Controller;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class SelectionFactory
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(DateTime).TypeHandle;
        }
    }
}
