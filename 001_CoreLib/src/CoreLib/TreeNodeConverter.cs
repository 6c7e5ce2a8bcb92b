/*
 * Exposes read-only properties: a ProductOS value, two typed objects and four strings, one of
 * which is AppDataFolder.
 */
using Seldevel.Common;

namespace CoreLib;

public interface TreeNodeConverter
{
    ProductOS ProductOS { get; }
    ConditionEditor AboutInfo { get; }
    DialogEditor PP2Platform { get; }
    string AppDataFolder { get; }
    string NavigateControl { get; }
    string PublishGroup { get; }
    string QuoteDrive { get; }
}
