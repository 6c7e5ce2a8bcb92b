/*
 * Defines StubConverter, a disposable contract whose calls are keyed by strings, ints, dates and
 * date ranges. Alongside it sit two delegate types, one over an ExceptionBundle and one over the
 * running ISquad, and two static slots typed Exception and IOException that start null.
 */
using System;
using System.Threading;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Persistence;

namespace CoreLib;

public interface StubConverter : IDisposable
{
    void PublishGroup(string colorInstance, DateTimeRange nextAddress);
    string QuoteDrive(string colorInstance);

    void NavigateControl(int colorInstance);

    void AllocateFile(bool colorInstance);
    void FindXmlFile(out DateTime colorInstance, int nextAddress, string rootNode);

    /// <summary>
    /// Implementers must assign both out DateTimes before returning, whatever the bool result,
    /// because C# requires every out parameter to be set on every return path.
    /// </summary>
    bool DisableDatabase(out DateTime colorInstance, out DateTime nextAddress, string rootNode, long nameAvailable);
    ActivityConverter UncheckPane(TreeNodeInvoker colorInstance, int nextAddress, DateTime rootNode, out int nameAvailable);
    long QuoteBookmark(string colorInstance, int nextAddress);

    /// <summary>
    /// The false defaults are compiled into each calling assembly, so changing them only takes
    /// effect once callers are rebuilt.
    /// </summary>
    void UnregisterPlugin(string colorInstance, bool nextAddress = false, bool rootNode = false);
    void FindAssistant(CancellationToken colorInstance);
}

public delegate void StubDesigner(Seldevel.ExceptionManagement.ExceptionBundle bundle);

internal sealed class StubDictionary
{
    internal static Exception colorInstance;
}

public delegate void StubManager(ISquad runningSquad);

internal sealed class StubService
{
    internal static System.IO.IOException colorInstance;
}
