namespace Seldevel.Common;

using System;
using Remoting;

/// <summary>
/// A range between two points in time.
/// </summary>
[ConstructClass(ConstructType.PublishGroup)]
// Keep as a class because MonoTouch has issues with value types (7:09 AM 4/22/2016)
public class DateTimeRange : IDateTimeRange
{
    /// <summary>
    /// Creates a range from start to end.
    /// </summary>
    public DateTimeRange(DateTime start, DateTime end)
    {
        Start = start;
        End = end;
    }

    /// <summary>
    /// Creates an empty range.
    /// </summary>
    public DateTimeRange()
    {
    }

    /// <summary>
    /// Beginning of the range.
    /// </summary>
    public DateTime Start { get; set; }
    /// <summary>
    /// End of the range.
    /// </summary>
    public DateTime End { get; set; }

    /// <summary>
    /// Tests whether the ranges overlap.
    /// </summary>
    public bool Intersects(DateTimeRange test)
    {
        // Ranges that only touch at an endpoint still count as overlapping.
        return !(Start > test.End || test.Start > End);
    }

    /// <summary>
    /// Tests whether the time lies within the range.
    /// </summary>
    public bool Contains(DateTime test)
    {
        return (Start <= test) && (test <= End);
    }

    /// <summary>
    /// Tests whether the other range lies within this range.
    /// </summary>
    public bool Contains(DateTimeRange test)
    {
        return (Start <= test.Start) && (test.End <= End);
    }

    /// <summary>
    /// Gets the week, starting on Sunday, that contains the given time.
    /// </summary>
    public static DateTimeRange GetWeekRange(DateTime dt)
    {
        // dt.Date keeps dt's Kind, so the bounds of the week are in the same kind as the input.
        DayOfWeek weekStart = DayOfWeek.Sunday;
        DateTime startOfWeek = dt.Date;
        while (startOfWeek.DayOfWeek != weekStart)
            startOfWeek = startOfWeek.AddDays(-1);
        // The end is one millisecond before the next Sunday, so Contains with inclusive ends never
        // reaches into the next week.
        return new DateTimeRange(startOfWeek, startOfWeek.AddDays(7).AddMilliseconds(-1));
    }
}
