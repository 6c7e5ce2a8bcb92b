/*
 * Converts an object to MetaSettings with as, returning null on null or mismatch.
 */
using MetaUI;
using Seldevel.Controller;
using System;

namespace CoreLib
{
    internal sealed class StoreDictionary
    {
        internal static MetaSettings PublishGroup(Object colorInstance)
        {
            return colorInstance as MetaSettings;
        }
    }
}
