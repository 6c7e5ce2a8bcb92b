/*
 * Holds static slots for default MetaSettings, an AttachToken callback and an array of string
 * factories.
 */
using System;
using MetaUI;
using Seldevel.Alerts.Actions;

namespace CoreLib;

internal sealed class ReferenceCollection
{
    /// <summary>
    /// Unlike its siblings, this slot is named DefaultSettings, but it also starts null.
    /// </summary>
    internal static MetaSettings DefaultSettings;
}

internal sealed class ReferenceProvider
{
    internal static Action<AttachToken> colorInstance;
}
internal sealed class ReferenceStream
{
    internal static Func<string>[] colorInstance;
}
