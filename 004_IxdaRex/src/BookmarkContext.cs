using System;
using System.Collections.Generic;

namespace IxdaRex;

/// <summary>
/// Immutable pair. Equality and hashing both use the default comparers of the two values.
/// </summary>
sealed class BookmarkContext<T0, T1>
{
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 column;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 position;

    [global::System.Diagnostics.DebuggerHidden]
    public BookmarkContext(T0 col, T1 index)
    {
        column = col;
        position = index;
    }

    public T0 col => column;

    public T1 index => position;

    [global::System.Diagnostics.DebuggerHidden]
    public override bool Equals(object value)
    {
        BookmarkContext<T0, T1> other = value as BookmarkContext<T0, T1>;
        // Null or a different closed type gives false. The second value is compared only after the
        // first matches.
        if (other != null && EqualityComparer<T0>.Default.Equals(column, other.column))
        {
            return EqualityComparer<T1>.Default.Equals(position, other.position);
        }

        return false;
    }

    [global::System.Diagnostics.DebuggerHidden]
    public override int GetHashCode()
    {
        // Built from the same two values as Equals, so equal instances always hash alike.
        return (unchecked(488722122 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(column)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(position);
    }

    [global::System.Diagnostics.DebuggerHidden]
    public override string ToString()
    {
        global::System.IFormatProvider provider = null;
        // The format at offset 248 must use no placeholder above {1}. Null values print as empty
        // text.
        global::System.String format = MemoryConverter.PublishGroup(248);
        global::System.Object[] args = DeviceManager.PublishGroup(2);
        args[0] = column?.ToString();
        args[1] = position?.ToString();
        return string.Format(provider, format, args);
    }
}
