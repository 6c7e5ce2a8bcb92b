using System;
using System.Collections.Generic;

namespace IxdaRex;

/// <summary>
/// Immutable pair. It is equal only to another Group with the same type arguments whose two values
/// both match.
/// </summary>
sealed class Group<T0, T1>
{
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 sentinel;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 machine;

    [global::System.Diagnostics.DebuggerHidden]
    public Group(T0 sentinelName, T1 machineID)
    {
        sentinel = sentinelName;
        machine = machineID;
    }

    public T0 sentinelName => sentinel;

    public T1 machineID => machine;

    [global::System.Diagnostics.DebuggerHidden]
    public override bool Equals(object value)
    {
        Group<T0, T1> other = value as Group<T0, T1>;
        // The second value is compared only when the first one matches.
        if (other != null && EqualityComparer<T0>.Default.Equals(sentinel, other.sentinel))
        {
            return EqualityComparer<T1>.Default.Equals(machine, other.machine);
        }

        return false;
    }

    [global::System.Diagnostics.DebuggerHidden]
    public override int GetHashCode()
    {
        // Mixes both default hashes, so pairs that are equal always get equal hashes.
        return (unchecked(-509276825 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(sentinel)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(machine);
    }

    [global::System.Diagnostics.DebuggerHidden]
    public override string ToString()
    {
        global::System.IFormatProvider provider = null;
        // The format at offset 104 must use no placeholder above {1}. Null values print as empty
        // text.
        global::System.String format = MemoryConverter.PublishGroup(104);
        global::System.Object[] args = DeviceManager.PublishGroup(2);
        args[0] = sentinel?.ToString();
        args[1] = machine?.ToString();
        return string.Format(provider, format, args);
    }
}
