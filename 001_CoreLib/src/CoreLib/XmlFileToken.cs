/*
 * Returns the length of an array of BitmapFactory MemoryType values as nuint.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using BitmapFactory;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.Model;
using Seldevel.Settings;
using MemoryType = BitmapFactory.MemoryType;

namespace CoreLib
{
    internal sealed class XmlFileToken
    {
        /// <summary>
        /// Length is never negative, so the conversion to nuint cannot wrap; a null array throws
        /// NullReferenceException before any conversion.
        /// </summary>
        internal static nuint PublishGroup(MemoryType[] colorInstance)
        {
            return (nuint)colorInstance.Length;
        }
    }
}
