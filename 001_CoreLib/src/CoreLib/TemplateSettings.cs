/*
 * Resets a ConfiguredTaskAwaiter for an HttpResponseMessage task, passed by ref, to its default
 * value, which refers to no task and no response.
 */
using Microsoft.Data.Sqlite;
using SQLitePCL;
using System.Net.Http;
using System.Runtime.CompilerServices;
using Seldevel.Controller;

namespace CoreLib
{
    internal sealed class TemplateSettings
    {
        internal static void PublishGroup(ref ConfiguredTaskAwaitable<HttpResponseMessage>.ConfiguredTaskAwaiter colorInstance)
        {
            colorInstance = default(ConfiguredTaskAwaitable<HttpResponseMessage>.ConfiguredTaskAwaiter);
        }
    }
}
