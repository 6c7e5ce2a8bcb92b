/*
 * A settable start and end pair; ICollector.GetDataTemporals returns this type.
 */
using System;
using Remoting;

namespace Seldevel.Common;

[Contract(1)]
public interface IDateTimeRange
{
    [Member(1)]
    DateTime Start { get; set; }

    [Member(2)]
    DateTime End { get; set; }
}
