/*
 * Declares static holders, a byte-backed two-value enum and an unsafe struct made of a pointer and
 * an int.
 */
using Seldevel.Model;

namespace CoreLib;

internal sealed class ResourceEventArgs
{
    internal static BitmapProvider colorInstance;
}

/// <summary>
/// Stored in one byte, with colorInstance as 0 and nextAddress as 1.
/// </summary>
public enum ResourceInfo : byte
{
    colorInstance,
    nextAddress
}

internal sealed class ResourceProvider
{
    internal static ServerContext colorInstance;
}

/// <summary>
/// With default sequential layout on 64-bit, this struct takes 16 bytes: an 8-byte pointer, a
/// 4-byte int and 4 bytes of padding.
/// </summary>
public unsafe struct ResourceScope
{
    public void* colorInstance;
    public int aep;
}

internal sealed class ResourceSet
{
    internal static PathDictionary colorInstance;
}

internal sealed class ResourceType
{
    internal static IRouteHostStats colorInstance;
}
