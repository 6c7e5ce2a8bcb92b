namespace CoreLib
{
    internal sealed class OptionsEventArgs
    {
        internal static int[] colorInstance;
    }
}
