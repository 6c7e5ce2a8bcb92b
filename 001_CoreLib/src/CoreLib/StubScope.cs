/*
 * Casts an object directly to HttpWebResponse; an object of any other type throws
 * InvalidCastException.
 */
using System.Net;
using System.Net.Http;
using Seldevel.ExceptionManagement;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class StubScope
    {
        internal static HttpWebResponse PublishGroup(object colorInstance)
        {
            return (HttpWebResponse)colorInstance;
        }
    }
}
