/*
 * Defines SymbolStack, a contract keyed by int IDs, times and spans that returns BitmapLayout,
 * BuilderAttribute, AspectContext and int lists. It also holds static slots for a Version, data
 * point buckets, an OutlineDesigner, a Uri and a Jint JsValue, and declares a delegate over
 * next-trace-started arguments.
 */
using System;
using System.Collections.Generic;
using Jint.Native;
using Seldevel.Controller;
using Seldevel.Model;

namespace CoreLib;

internal sealed class SymbolAttribute
{
    internal static Version colorInstance;
}

internal sealed class SymbolOptions
{
    internal static IDataPointBuckets colorInstance;
}

internal sealed class SymbolSerializer
{
    internal static OutlineDesigner colorInstance;
}

public delegate void SymbolSettings(INextTraceStartedEventArgs args);

public interface SymbolStack
{
    BitmapLayout QuoteDrive(int colorInstance);
    /// <summary>
    /// Takes three sequences at once; an implementer that enumerates them more than once will run
    /// any lazy source again each time.
    /// </summary>
    void NavigateControl(int colorInstance, DateTime nextAddress, TimeSpan rootNode, IEnumerable<MenuConverter> nameAvailable, IEnumerable<int> queryHandle, IEnumerable<ActivityConverter> versionHeader);
    BuilderAttribute AllocateFile(int colorInstance, TimeSpan nextAddress);
    void FindXmlFile(int colorInstance);

    bool DisableDatabase(string colorInstance, int nextAddress);
    /// <summary>
    /// Returns a list and also two out values, an int and a long, which implementers must assign on
    /// every return path.
    /// </summary>
    List<int> UncheckPane(ActivityInvoker colorInstance, DateTime nextAddress, DateTime rootNode, out int nameAvailable, out long queryHandle);
    AspectContext QuoteBookmark(IEnumerable<ProcessEditor> colorInstance, ViewScope nextAddress, DateTime rootNode);
    /// <summary>
    /// versionHeader is a Func&lt;CollectorStatus&gt;, so the status is read whenever the
    /// implementer invokes it, not at the moment the call is made.
    /// </summary>
    void UnregisterPlugin(string colorInstance, DateTime nextAddress, TimeSpan rootNode, TreeNodeInvoker nameAvailable, Hosts queryHandle, Func<CollectorStatus> versionHeader);

    /// <summary>
    /// A read-write property, so implementers must supply both the get and the set accessor.
    /// </summary>
    BuilderAttribute FindAssistant { get; set; }
}

internal sealed class SymbolToken
{
    internal static Uri colorInstance;
}

internal sealed class SymbolType
{
    internal static JsValue colorInstance;
}

/// <summary>
/// The type of SymbolSerializer's static slot; nothing reads the slot.
/// </summary>
internal sealed class OutlineDesigner
{
}
