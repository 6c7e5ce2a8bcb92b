/*
 * A read-only range: a TimeSpan period plus start and end DateTimes.
 */
using System;
using Remoting;

namespace Seldevel.Common;

[Contract(1)]
public interface ITemporalRange
{
    [Member(1)]
    TimeSpan Period { get; }

    [Member(2)]
    DateTime StartDatime { get; }

    [Member(3)]
    DateTime EndDatime { get; }
}
