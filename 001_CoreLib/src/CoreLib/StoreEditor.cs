/*
 * Resets a TaskAwaiter<MemoryStream> passed by ref to its default value, which holds no task
 * reference, overwriting the caller's awaiter.
 */
using System.Diagnostics.Contracts;
using System.IO;
using System.Runtime.CompilerServices;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.ScriptedDOMPage;
using Seldevel.Settings;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class StoreEditor
    {
        internal static void PublishGroup(ref TaskAwaiter<MemoryStream> colorInstance)
        {
            colorInstance = default(TaskAwaiter<MemoryStream>);
        }
    }
}
