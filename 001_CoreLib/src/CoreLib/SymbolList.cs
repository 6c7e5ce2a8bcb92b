/*
 * Converts an object to SummaryProxy with as, returning null for null or mismatched input.
 */
using Seldevel.ExceptionManagement;

using System;
using Seldevel.Model;

namespace CoreLib
{
    internal sealed class SymbolList
    {
        internal static SummaryProxy PublishGroup(Object colorInstance)
        {
            return colorInstance as SummaryProxy;
        }
    }
}
