/*
 * Allocates a zero-filled byte array of the given length, for example 4 gives {0,0,0,0}; a
 * negative length throws OverflowException.
 */
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serialization = System.Runtime.Serialization;
using Seldevel.Utils;
using Seldevel.ExceptionManagement;

namespace CoreLib
{
    internal sealed class ToolbarQueue
    {
        internal static byte[] PublishGroup(int colorInstance)
        {
            return new byte[colorInstance];
        }
    }
}
