using Mustache;

namespace CoreLib
{
    internal sealed class ActivityCollection
    {
        internal static FormatCompiler colorInstance;
    }
}
