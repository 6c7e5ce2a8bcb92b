/*
 * Holds one shared static IWebHost reference, null until some code assigns it.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebInterface
{
    internal sealed class ImageScopeSymbolDictionary
    {
        internal static Microsoft.AspNetCore.Hosting.IWebHost colorInstance;
    }
}
