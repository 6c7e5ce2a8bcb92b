using System;
using System.Collections.Generic;

namespace IxdaRex;

/// <summary>
/// Immutable three-value record. Two instances are equal only when all three values match under
/// each type's default comparer.
/// </summary>
sealed class DeploymentSite<T0, T1, T2>
{
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 subject;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 textBody;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T2 htmlBody;

    [global::System.Diagnostics.DebuggerHidden]
    public DeploymentSite(T0 subject, T1 textBody, T2 htmlBody)
    {
        this.subject = subject;
        this.textBody = textBody;
        this.htmlBody = htmlBody;
    }

    public T0 Subject => subject;

    public T1 TextBody => textBody;

    public T2 HtmlBody => htmlBody;

    [global::System.Diagnostics.DebuggerHidden]
    public override bool Equals(object value)
    {
        DeploymentSite<T0, T1, T2> other = value as DeploymentSite<T0, T1, T2>;
        // Null or any other type gives false. The third value is compared only after the first two
        // match.
        if (other != null && EqualityComparer<T0>.Default.Equals(subject, other.subject) && EqualityComparer<T1>.Default.Equals(textBody, other.textBody))
        {
            return EqualityComparer<T2>.Default.Equals(htmlBody, other.htmlBody);
        }

        return false;
    }

    [global::System.Diagnostics.DebuggerHidden]
    public override int GetHashCode()
    {
        // Each value's default hash is folded in with the multiplier -1521134295, so equal records
        // always hash alike.
        return ((unchecked(371731478 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(subject)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(textBody)) * -1521134295 + EqualityComparer<T2>.Default.GetHashCode(htmlBody);
    }

    [global::System.Diagnostics.DebuggerHidden]
    public override string ToString()
    {
        global::System.IFormatProvider provider = null;
        global::System.String format = MemoryConverter.PublishGroup(1);
        // The format string comes from table offset 1 and must use no placeholder above {2}. Null
        // values become null arguments, which string.Format renders as empty text.
        global::System.Object[] args = DeviceManager.PublishGroup(3);
        args[0] = subject?.ToString();
        args[1] = textBody?.ToString();
        args[2] = htmlBody?.ToString();
        return string.Format(provider, format, args);
    }
}
