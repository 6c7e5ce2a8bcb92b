namespace CoreLib
{
    internal sealed class ActivatorOptions
    {
        internal static ConnectionSerializer colorInstance;
    }
}
