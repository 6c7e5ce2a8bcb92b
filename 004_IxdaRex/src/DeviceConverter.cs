/*
 * Casts an object directly to BuilderConverter; a mismatch throws InvalidCastException.
 */
namespace IxdaRex
{
    internal sealed class DeviceConverter
    {
        internal static BuilderConverter PublishGroup(object colorInstance)
        {
            return (BuilderConverter)colorInstance;
        }
    }
}
