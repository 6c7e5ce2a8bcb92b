/*
 * Casts an object directly to AddinStack and returns it under that static type.
 */
using Jint;
using Jint.Native;
using Microsoft.CSharp;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;

using Seldevel.Model;
using Seldevel.Utils;

using BigInt = System.Numerics.BigInteger;
using JavaScriptSystemException = Jint.Runtime.JavaScriptException;

using Path = System.IO.Path;
using MagHubClient;
using MagHubShared;
using Timer = System.Threading.Timer;
using AngleSharp;
using System.Dynamic;

namespace CoreLib
{
    internal sealed class QueueLoader
    {
        /// <summary>
        /// An object of a mismatched runtime type throws InvalidCastException at the cast; the
        /// method makes no check or conversion beyond the cast.
        /// </summary>
        internal static AddinStack PublishGroup(object colorInstance)
        {
            return (AddinStack)colorInstance;
        }

    }
}
