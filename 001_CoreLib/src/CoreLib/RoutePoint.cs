/*
 * Declares static holders for a PhysicalAddress, a MetaSetting and a DirectoryType, an unsafe
 * struct linked to ResourceScope, and two delegates over row updates and over an ILicense.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using MetaUI;
using Seldevel.Licensing;

namespace CoreLib;

internal sealed class SelectionDesigner
{
    internal static PhysicalAddress colorInstance;
}

internal sealed class SelectionLoader
{
    internal static MetaSetting colorInstance;
}

/// <summary>
/// Default sequential layout keeps the fields in declared order. On 64-bit, padding after aeq and
/// after aes brings the size to 48 bytes; on 32-bit there is no padding and the size is 28 bytes.
/// </summary>
public unsafe struct SelectionStack
{
    public void* colorInstance;
    public uint aeq;
    public ResourceScope* aer;
    public int aes;
    public nint aet;

    public int nextAddress;
    public int rootNode;
}

public delegate void SelectionStream(int totalRowCount, Dictionary<int, DirectoryStack> updatedRows, float maxRouteLatency, bool zeroSamples);

public delegate void SelectionTable(ILicense license);

internal sealed class SelectionToken
{
    internal static DirectoryType colorInstance;
}
