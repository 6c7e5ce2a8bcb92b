/*
 * Overwrites a caller's TaskAwaiter<MigrationResult> with its default value through the ref
 * parameter, so the caller's variable no longer holds the awaiter it had before.
 */
using IxdaRex.WPF.LegacyMigrations;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows.Automation;

namespace IxdaRex
{
    internal sealed class ControlInvokerSymbolDictionary
    {
        internal static void PublishGroup(ref TaskAwaiter<MigrationResult> colorInstance) {
            colorInstance = default(TaskAwaiter<MigrationResult>);
        }
    }
}
