/*
 * Casts an object to ContextEventArgs, so any object of another type throws InvalidCastException
 * at this call.
 */
using System;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;

namespace CoreLib
{
  sealed class BitmapCollection
  {
    internal static ContextEventArgs PublishGroup(Object colorInstance) => (ContextEventArgs)colorInstance;
  }
}
