/*
 * Holds one shared static IHost slot from the Seldevel model namespace, at its default until some
 * code assigns it.
 */
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Seldevel.Settings;
using Utils;

namespace WebInterface
{
    internal sealed class MenuConverterSymbolDictionary
    {
        internal static Seldevel.Model.IHost colorInstance;
    }
}
