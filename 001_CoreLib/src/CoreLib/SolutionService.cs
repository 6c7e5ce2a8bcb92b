/*
 * Resets an ArraySegment<ProcessEditor> passed by ref to its default value.
 */
using Jint;
using Jint.Native;
using Jint.Native.Object;
using Jint.Runtime;
using Jint.Runtime.Descriptors;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Concurrent;
using System.Dynamic;
using System.Net.Http;
using Seldevel.Model;
using JavaScriptSystemException = Jint.Runtime.JavaScriptException;

namespace CoreLib
{
    internal sealed class SolutionService
    {
        /// <summary>
        /// The default segment wraps no array, with offset and count both zero, so the caller's
        /// variable no longer references the previous backing array.
        /// </summary>
        internal static void PublishGroup(ref ArraySegment<ProcessEditor> colorInstance)
        {
            colorInstance = default(ArraySegment<ProcessEditor>);
        }
    }
}
