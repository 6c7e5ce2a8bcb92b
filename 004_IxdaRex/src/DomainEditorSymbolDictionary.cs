/*
 * Casts an object to InvalidOperationException with as; derived exceptions such as
 * ObjectDisposedException also match, and others give null.
 */
using System.Collections.Concurrent;

namespace IxdaRex
{
    internal sealed class DomainEditorSymbolDictionary
    {
        internal static System.InvalidOperationException PublishGroup(object colorInstance)
        {
            return colorInstance as System.InvalidOperationException;
        }
    }
}
