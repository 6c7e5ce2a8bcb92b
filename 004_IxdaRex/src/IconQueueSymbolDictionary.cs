/*
 * Casts the object to AspectQueue; an object of any other type throws InvalidCastException instead
 * of returning null.
 */
using System.Windows;
using System.Windows.Controls;

namespace IxdaRex
{
    internal sealed class IconQueueSymbolDictionary
    {
        internal static AspectQueue PublishGroup(object colorInstance)
        {
            return (AspectQueue)colorInstance;
        }
    }
}
