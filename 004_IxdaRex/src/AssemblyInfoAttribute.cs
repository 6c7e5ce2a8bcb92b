using System;

namespace IxdaRex;

/// <summary>
/// Marker attribute only. The constructor's string is discarded and never stored.
/// </summary>
class AssemblyInfoAttribute : Attribute
{
    public AssemblyInfoAttribute(string str)
    {
    }
}
