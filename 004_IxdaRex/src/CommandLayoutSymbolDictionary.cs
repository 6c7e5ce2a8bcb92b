/*
 * Casts an object to a ListCollectionView with as; a null or non-matching argument yields null
 * rather than an exception.
 */
using Seldevel.Utils;
using System.Diagnostics.CodeAnalysis;

namespace IxdaRex
{
    internal sealed class CommandLayoutSymbolDictionary
    {
        internal static System.Windows.Data.ListCollectionView PublishGroup(object colorInstance)
        {
            return colorInstance as System.Windows.Data.ListCollectionView;
        }
    }
}
