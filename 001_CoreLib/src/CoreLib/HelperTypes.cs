// Types that only the engine's cast and slot helpers name, and that the tree holds under no other
// name: each has the plainest declaration its helper needs and holds nothing.
namespace CoreLib
{
    internal class WindowContext { }

    internal class QueueDesigner { }

    internal class DatabaseProvider { }

    internal class TemplateVariableNode { }

    internal class ScriptException : System.Exception { }

    internal class BitmapManager { }

    internal class SelectionContext { }
}

namespace BitmapFactory
{
    internal struct MemoryType { }
}
