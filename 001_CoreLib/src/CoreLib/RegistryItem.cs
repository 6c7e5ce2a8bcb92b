/*
 * Groups static slots for a ViewScope, a PluginType, a SqliteCommand, a NetworkInterface array and
 * an ICollectorSessionData, plus two delegates over a ViewScope and over a DatabaseTree.
 */
using System.Net.NetworkInformation;
using Microsoft.Data.Sqlite;
using Seldevel.Controller;

namespace CoreLib;

internal sealed class Registry
{
    internal static ViewScope colorInstance;
}

internal sealed class RegistryAttribute
{
    internal static PluginType colorInstance;
}

internal sealed class RegistryContext
{
    /// <summary>
    /// SqliteCommand is IDisposable, so code that replaces this slot is responsible for disposing
    /// the command it drops.
    /// </summary>
    internal static SqliteCommand colorInstance;
}

internal sealed class RegistryDictionary
{
    internal static NetworkInterface[] colorInstance;
}

internal sealed class RegistryInvoker
{
    internal static ICollectorSessionData colorInstance;
}

public delegate void RegistrySerializer(ViewScope host, long updateNumber);

public delegate void RegistrySite(DatabaseTree state);
