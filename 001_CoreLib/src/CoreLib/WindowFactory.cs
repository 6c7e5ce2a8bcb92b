/*
 * Defines WindowResolver, the disposable type returned by StoreSet.MasterStorage. It exposes alert
 * config and SolutionAttribute squad storage, raises exceptions through an event, and handles
 * snapshots, sync states and assemblies by string key. Alongside it sit a text-measuring contract
 * and a static MemoryStream slot.
 */
using System;
using System.IO;
using Seldevel.Persistence;
using Seldevel.Controller;

namespace CoreLib;

internal sealed class WindowInvoker
{
    /// <summary>
    /// A MemoryStream keeps a single Position, so all code that shares this static slot also shares
    /// its read and write cursor.
    /// </summary>
    internal static MemoryStream colorInstance;
}

public interface WindowProvider
{
    /// <summary>
    /// Computes a float from an ColumnDef and a string.
    /// </summary>
    float MeasureText(ColumnDef colorInstance, string nextAddress);
}

public interface WindowResolver : IDisposable
{
    event Action<Exception> PublishGroup;
    PluginType AlertConfigStorage { get; }
    SolutionAttribute SquadStorage { get; }

    string QuoteDrive(string colorInstance);
    byte[] NavigateControl();

    ISessionSnapshot[] AllocateFile(string colorInstance);
    ISessionSyncState[] FindXmlFile(string colorInstance);
    (int, string) DisableDatabase(string colorInstance);

    ISessionSnapshot[] UncheckPane();

    Assembly QuoteBookmark(string colorInstance);
    string[] UnregisterPlugin();

    bool FindAssistant();
    void CloseComponent(string colorInstance);
    long ClearMenuItem(string colorInstance);
    /// <summary>
    /// Implementers must assign both out DateTimes before returning, because C# requires every out
    /// parameter to be set.
    /// </summary>
    void SearchBookmark(out DateTime colorInstance, out DateTime nextAddress, string rootNode, long nameAvailable);
    void IncreasePlugin(string colorInstance);
}
