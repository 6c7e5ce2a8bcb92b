/*
 * Allocates an array of CSharpArgumentInfo from the C# runtime binder library with the requested
 * length; every slot is null until filled, and a negative length throws OverflowException.
 */
using IxdaRex.WPF;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Security;
using ActiproSoftware.Windows;
using System.Windows;
using Microsoft.CSharp.RuntimeBinder;

namespace IxdaRex
{
    internal sealed class FunctionSite
    {
        internal static CSharpArgumentInfo[] PublishGroup(int colorInstance)
        {
            return new CSharpArgumentInfo[colorInstance];
        }
    }
}
