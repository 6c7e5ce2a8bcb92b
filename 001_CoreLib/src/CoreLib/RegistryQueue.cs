/*
 * Subtracts the second DateTime from the first, for example 10:00 minus 09:30 gives a TimeSpan of
 * 30 minutes.
 */
using Microsoft.CSharp;

using System;
using System.CodeDom.Compiler;
using Seldevel.Settings;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class RegistryQueue
    {
        internal static TimeSpan PublishGroup(DateTime colorInstance, DateTime nextAddress)
        {
            return colorInstance - nextAddress;
        }
    }
}
