namespace CoreLib
{
    internal sealed class ConfigSettings
    {
        internal static System.Threading.Timer colorInstance;
    }
}
