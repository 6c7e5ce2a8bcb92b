/*
 * Returns the number of entries in a DirectoryInfo array as nuint; a null array throws.
 */
using Jint;
using Jint.Native;
using System;
using System.IO;

namespace CoreLib
{
    internal sealed class ServerTable
    {
        internal static nuint PublishGroup(DirectoryInfo[] colorInstance)
        {
            return (nuint)colorInstance.Length;
        }
    }
}
