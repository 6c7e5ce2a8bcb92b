/*
 * Holds a single static byte array, which is null until something assigns it.
 */
namespace CoreLib;

internal sealed class VectorScope
{
    internal static byte[] colorInstance;
}
