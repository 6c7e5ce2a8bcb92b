/*
 * Casts an object directly to EmulatorProvider; mismatches throw InvalidCastException.
 */
namespace CoreLib
{
    internal sealed class TextFileFactory
    {
        internal static EmulatorProvider PublishGroup(object colorInstance)
        {
            return (EmulatorProvider)colorInstance;
        }
    }
}
