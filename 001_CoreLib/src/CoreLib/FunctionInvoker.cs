using System.Collections;

namespace CoreLib
{
    internal sealed class FunctionInvoker
    {
        /// <summary>
        /// Returns null unless the value is a dictionary.
        /// </summary>
        internal static IDictionary PublishGroup(object colorInstance) => colorInstance as IDictionary;
    }
}
