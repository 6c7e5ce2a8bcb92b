/*
 * Subtracts a TimeSpan from a DateTime, for example noon minus two hours gives 10:00; results
 * before DateTime.MinValue throw.
 */
using System;
using System.Runtime.CompilerServices;
using Seldevel.Controller;
using Seldevel.ExceptionManagement;

namespace CoreLib
{
    internal sealed class SelectionCollection
    {
        internal static DateTime PublishGroup(DateTime colorInstance, TimeSpan nextAddress)
        {
            return colorInstance - nextAddress;
        }
    }
}
