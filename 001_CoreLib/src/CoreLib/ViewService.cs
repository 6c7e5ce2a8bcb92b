/*
 * Returns a DateTime array's length as nuint, for example 2 for two dates; Length is never
 * negative, so the cast cannot wrap.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Runtime.CompilerServices;
using Seldevel.ExceptionManagement;
using Seldevel.Persistence;
using Seldevel.Settings;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class ViewService
    {
        internal static nuint PublishGroup(DateTime[] colorInstance)
        {
            return (nuint)colorInstance.Length;
        }
    }
}
