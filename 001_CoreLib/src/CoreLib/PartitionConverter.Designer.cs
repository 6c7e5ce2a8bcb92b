using Seldevel.ScriptedDOMPage;

namespace CoreLib
{
    internal sealed class PartitionConverter
    {
        internal static ControlHtmlElement colorInstance;
    }
}
