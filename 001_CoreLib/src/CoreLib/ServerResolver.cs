/*
 * Allocates an ISessionSnapshot array of the given length with each slot at its default; a
 * negative length throws OverflowException.
 */
using System;
using Seldevel.ExceptionManagement;
using Seldevel.Persistence;
using Exception = System.Exception;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class ServerResolver
    {
        internal static ISessionSnapshot[] PublishGroup(int colorInstance)
        {
            return new ISessionSnapshot[colorInstance];
        }
    }
}
