/*
 * Keeps one static ScriptException and one static ExpandoObject, whose members are added at run
 * time.
 */
using System.Dynamic;
using MetaUI;

namespace CoreLib;

internal sealed class ToolboxLoader
{
    internal static ScriptException colorInstance;
}

internal sealed class ToolboxManager
{
    internal static ExpandoObject colorInstance;
}
