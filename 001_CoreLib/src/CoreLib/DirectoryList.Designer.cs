namespace CoreLib
{
    internal sealed class DirectoryList
    {
        internal static ConditionFactory colorInstance;
    }
}
