using System;
using System.Collections.Generic;
using Seldevel.Alerts;
using Seldevel.Controller;
using Seldevel.Licensing;

namespace CoreLib;

internal sealed class VectorCollection
{
    /// <summary>
    /// A static format provider slot.
    /// </summary>
    internal static IFormatProvider colorInstance;
}

internal sealed class VectorInfo
{
    /// <summary>
    /// A static list of ints. Its contents can change after it is read.
    /// </summary>
    internal static List<int> colorInstance;
}

/// <summary>
/// Callback that receives a license.
/// </summary>
public delegate void VectorInvoker(ILicense license);

internal sealed class VectorManager
{
    /// <summary>
    /// A static VectorContext slot.
    /// </summary>
    internal static VectorContext colorInstance;
}

/// <summary>
/// The type of VectorManager's static slot; nothing reads the slot.
/// </summary>
public sealed class VectorContext
{
}
