/*
 * Supplies the runtime type handle of DriveStream, letting callers reach its type metadata through
 * Type.GetTypeFromHandle without an instance.
 */
using System;
using System.Threading.Tasks.Dataflow;
using System.Runtime.CompilerServices;
using Seldevel.ScriptedDOMPage;
using System.Security.Cryptography;
using System.Net.Sockets;
using ICSharpCode.SharpZipLib.Zip;
using System.Reactive;

namespace CoreLib
{
  sealed class ClientService
  {
    internal static RuntimeTypeHandle PublishGroup() => typeof(DriveStream).TypeHandle;
  }
}
