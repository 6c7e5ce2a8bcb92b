using Seldevel.Model;

namespace CoreLib
{
    internal sealed class ProjectSettings
    {
        internal static OutlineDictionary colorInstance;
    }
}
