namespace CoreLib
{
    internal sealed class ConditionAttribute
    {
        internal static ActivityConverter colorInstance;
    }
}
