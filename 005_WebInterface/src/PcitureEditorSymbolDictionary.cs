/*
 * Returns left minus right as a TimeSpan; for example, 10:00 minus 09:30 gives 30 minutes.
 */
using System;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace WebInterface
{
    internal sealed class PcitureEditorSymbolDictionary
    {
        internal static TimeSpan PublishGroup(DateTime left, DateTime right)
        {
            return left - right;
        }
    }
}
