using System;
using System.Collections.Generic;

namespace IxdaRex;

/// <summary>
/// Immutable pair. It is equal only when both values match under their default comparers.
/// </summary>
sealed class TreeNodeDictionary<T0, T1>
{
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 settings;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 db;

    [global::System.Diagnostics.DebuggerHidden]
    public TreeNodeDictionary(T0 settings, T1 db)
    {
        this.settings = settings;
        this.db = db;
    }

    public T0 Settings => settings;

    public T1 DB => db;

    [global::System.Diagnostics.DebuggerHidden]
    public override bool Equals(object value)
    {
        TreeNodeDictionary<T0, T1> other = value as TreeNodeDictionary<T0, T1>;
        // Null or a different closed type gives false. The second value is compared only after the
        // first matches.
        if (other != null && EqualityComparer<T0>.Default.Equals(settings, other.settings))
        {
            return EqualityComparer<T1>.Default.Equals(db, other.db);
        }

        return false;
    }

    [global::System.Diagnostics.DebuggerHidden]
    public override int GetHashCode()
    {
        // Combines both default hashes, so equal instances always hash alike.
        return (unchecked(-1788121787 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(settings)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(db);
    }

    [global::System.Diagnostics.DebuggerHidden]
    public override string ToString()
    {
        global::System.IFormatProvider provider = null;
        // The format at offset 187 must use no placeholder above {1}. Null values print as empty
        // text.
        global::System.String format = MemoryConverter.PublishGroup(187);
        global::System.Object[] args = DeviceManager.PublishGroup(2);
        args[0] = settings?.ToString();
        args[1] = db?.ToString();
        return string.Format(provider, format, args);
    }
}
