using System.Collections.Generic;

namespace CoreLib
{
    internal sealed class OutlineInvoker
    {
        /// <summary>
        /// Direct cast to a sequence of objects; a value that is none throws InvalidCastException.
        /// </summary>
        internal static IEnumerable<object> PublishGroup(object colorInstance) => (IEnumerable<object>)colorInstance;
    }
}
