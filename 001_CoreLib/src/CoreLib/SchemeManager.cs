/*
 * Statically holds a PaneSet and an int-keyed ViewScope dictionary, and declares a delegate taking
 * IMaghubBetaMessageReceivedArgs.
 */
using System.Collections.Generic;
using Seldevel.Controller;

namespace CoreLib;

internal sealed class ToolboxEventArgs
{
    internal static PaneSet colorInstance;
}

internal sealed class ToolboxFactory
{
    internal static Dictionary<int, ViewScope> colorInstance;
}

public delegate void ToolboxInfo(IMaghubBetaMessageReceivedArgs args);
