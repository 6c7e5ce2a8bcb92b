/*
 * Casts an object to a Newtonsoft JObject; a JArray, JValue or any other non-JObject throws
 * InvalidCastException, while null returns null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using Seldevel.ExceptionManagement;
using Seldevel.Settings;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class ServerCollection
    {
        internal static JObject PublishGroup(object colorInstance)
        {
            return (JObject)colorInstance;
        }
    }
}
