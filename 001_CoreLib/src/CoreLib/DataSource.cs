/*
 * Exposes alert log entries as an enumerable through TextFileContext, and keeps two process-wide
 * static slots: one holds a DiskSerializer and one holds a float array.
 */
using System.Collections.Generic;
using Seldevel.Alerts;

namespace CoreLib;

public interface TextFileContext
{
    IEnumerable<AlertLogEntryModel> LogEntries { get; }
}

internal sealed class TextFileEventArgs
{
    internal static DiskSerializer colorInstance;
}

internal sealed class TextFileInvoker
{
    internal static float[] colorInstance;
}
