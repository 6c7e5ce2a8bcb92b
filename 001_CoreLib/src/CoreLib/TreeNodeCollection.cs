/*
 * Converts a decimal to double, which may round, for example 0.1m becomes the nearest double
 * rather than exactly one tenth.
 */
using Microsoft.Data.Sqlite;
using System.IO.IsolatedStorage;
using System.Runtime.CompilerServices;
using Seldevel.Model;
using Seldevel.Utils;
using Newtonsoft.Json.Linq;

namespace CoreLib
{
    internal sealed class TreeNodeCollection
    {
        internal static double PublishGroup(decimal colorInstance)
        {
            return (double)colorInstance;
        }
    }
}
