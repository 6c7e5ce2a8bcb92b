using MetaUI;

namespace CoreLib
{
    internal sealed class DriveDictionary
    {
        internal static Trait colorInstance;
    }
}
