/*
 * Defines StoreSet, a disposable contract over sessions, snapshots, sync states and assemblies. It
 * reports exceptions through an event and exposes a WindowResolver through MasterStorage, and that
 * WindowResolver in turn exposes SolutionAttribute squad storage. Alongside it sit a
 * DateTime-to-string function slot, a Task<bool> slot, a slot for exception log state, and two
 * delegates, one over trace interval changes and one over a message string.
 */
using System;
using System.Threading.Tasks;
using Seldevel.Common;
using Seldevel.Persistence;

namespace CoreLib;

internal sealed class StoreAttribute
{
    internal static Func<DateTime, string> colorInstance;
}

public interface StoreSet : IDisposable
{
    event Action<Exception> PublishGroup;

    ActivityInvoker QuoteDrive(string colorInstance, bool nextAddress);
    /// <summary>
    /// Only the first two strings are required; the others default to empty strings, zeros,
    /// CollectorMode.Local and false, and those defaults are compiled into each caller.
    /// </summary>
    ActivityInvoker NavigateControl(string colorInstance, string nextAddress, string rootNode = "", string nameAvailable = "", long queryHandle = 0L, long versionHeader = 0, Seldevel.Controller.CollectorMode lastNode = Seldevel.Controller.CollectorMode.Local, bool previousFont = false);

    ISessionSnapshot[] AllocateFile();

    long FindXmlFile(string colorInstance);
    ISessionSyncState[] DisableDatabase(string colorInstance);
    ISessionSnapshot[] UncheckPane(string colorInstance);

    bool QuoteBookmark();

    Assembly UnregisterPlugin(string colorInstance);

    void FindAssistant(int colorInstance);
    string CloseComponent(string colorInstance);

    event NetworkAttribute ClearMenuItem;
    event NetworkAttribute SearchBookmark;
    event PaneConverter IncreasePlugin;

    string[] ResolveBitmap();

    void ClearIcon(LineService colorInstance, string nextAddress, long rootNode);

    void DeleteVector(bool colorInstance);
    string SaveServer(string colorInstance);
    /// <summary>
    /// This has the same shape as WindowResolver.SearchBookmark, and both out DateTimes must be
    /// assigned before the method returns.
    /// </summary>
    void SaveTextFile(out DateTime colorInstance, out DateTime nextAddress, string rootNode, long nameAvailable);

    /// <summary>
    /// Gives callers the WindowResolver, whose own members mirror several of StoreSet's, such as
    /// the Action&lt;Exception&gt; event and the string-keyed snapshot and sync-state lookups.
    /// </summary>
    WindowResolver MasterStorage { get; }

    /// <summary>
    /// Returns a DirectoryType and also fills three out values, two strings and a DateTimeRange,
    /// all of which must be set on every path.
    /// </summary>
    DirectoryType FormatImage(string colorInstance, out string nextAddress, out string rootNode, out DateTimeRange nameAvailable);
}

internal sealed class StreamContext
{
    internal static Task<bool> colorInstance;
}

/// <summary>
/// ICollector.TraceIntervalChanged is declared with this delegate type.
/// </summary>
public delegate void StreamDesigner(Seldevel.Controller.ITraceIntervalChangedArgs interval);

/// <summary>
/// WindowSet.AllocateFile is an event of this type and passes subscribers a single message string.
/// </summary>
public delegate void StreamSerializer(string message);

internal sealed class StreamSite
{
    internal static Seldevel.ExceptionManagement.ExceptionLogState colorInstance;
}
