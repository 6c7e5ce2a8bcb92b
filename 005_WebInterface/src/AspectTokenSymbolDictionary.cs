/*
 * Resets a TaskAwaiter of IPAddress passed by reference to its default value, which wraps no task
 * to await.
 */
using System.Net;
using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Mvc;

namespace WebInterface
{
    internal sealed class AspectTokenSymbolDictionary
    {
        internal static void PublishGroup(ref TaskAwaiter<IPAddress> value)
        {
            value = default(TaskAwaiter<IPAddress>);
        }
    }
}
