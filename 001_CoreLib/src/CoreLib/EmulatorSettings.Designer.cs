namespace CoreLib
{
    internal sealed class EmulatorSettings
    {
        internal static CommandDictionary colorInstance;
    }
}
