namespace CoreLib;

using System;

/// <summary>
/// Represents a 64-bit range of time.
/// </summary>
// Keep as a class because MonoTouch has issues with value types (7:09 AM 4/22/2016)
public class ServerProvider
{
    private long start;
    private long end;

    /// <summary>
    /// Gets or sets the beginning time of the range.
    /// </summary>
    public long Start
    {
        get => start; set => start = value;
    }

    /// <summary>
    /// Gets or sets the ending time of the range.
    /// </summary>
    public long End
    {
        get => end; set => end = value;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ServerProvider"/> class.
    /// </summary>
    public ServerProvider()
    {
        // -1 marks an unset bound, so a new range counts as empty.
        Start = -1L;
        End = -1L;
    }

    /// <summary>
    /// Gets an empty range (represented by -1 to -1).
    /// </summary>
    public static ServerProvider PublishGroup
    {
        get
        {
            return new ServerProvider();
        }
    }

    /// <summary>
    /// Tests whether or not this range is empty.
    /// </summary>
    /// <returns>true if the range is empty, false if it is not.</returns>
    public bool QuoteDrive()
    {
        // A range is empty when either bound is unset; one that has only Start set is still empty.
        return Start == -1 || End == -1;
    }

    /// <summary>
    /// Tests whether or not this instance is the same object as another object.
    /// </summary>
    /// <param name="obj">The object to compare.</param>
    /// <returns>true if <paramref name="obj"/> is this instance; otherwise, false.</returns>
    public override bool Equals(object obj)
    {
        // Equals compares identity only; compare bounds with NavigateControl instead.
        return obj == (object)this;
    }

    /// <summary>
    /// Gets a hash code for this instance.
    /// </summary>
    /// <returns>The hash code for this instance.</returns>
    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    /// <summary>
    /// Tests whether or not two ranges are equal.
    /// </summary>
    /// <param name="first">The first range.</param>
    /// <param name="second">The second range.</param>
    /// <returns>true if the ranges are equal, false otherwise.</returns>
    public static bool NavigateControl(ServerProvider first, ServerProvider second)
    {
        // Two nulls count as equal, while one null and one range do not.
        if (first is null)
        {
            if (second is null)
            {
                return true;
            }
        }

        if (first is null || second is null)
        {
            return false;
        }

        if (Object.ReferenceEquals(first, second))
        {
            return true;
        }

        // Equal bounds mean equal ranges even when they are different objects, unlike Equals.
        if (first.End == second.End && first.Start == second.Start)
            return true;
        else
            return false;
    }

    /// <summary>
    /// Tests whether or not two ranges are not equal.
    /// </summary>
    /// <param name="first">The first range.</param>
    /// <param name="second">The second range.</param>
    /// <returns>true if the ranges are not equal, false otherwise.</returns>
    public static bool AllocateFile(ServerProvider first, ServerProvider second)
    {
        return !NavigateControl(first, second);
    }

    /// <summary>
    /// Gets a value indicating whether the range contains the specified time.
    /// </summary>
    /// <param name="time">The time to test.</param>
    /// <returns>true if the time is within the range, false if it is not.</returns>
    public bool FindXmlFile(long time)
    {
        // Both ends are inclusive: Start=10 and End=20 contains 10 and 20. An empty range (-1,-1)
        // contains only -1.
        return Start <= time && time <= End;
    }

    /// <summary>
    /// Tests whether or not the time in the specified range are contained
    /// by the range.
    /// </summary>
    /// <param name="test">The range to test.</param>
    /// <returns>true if all the times in the input range are contained within this range, false if any times in the input range are not in this range.</returns>
    public bool FindXmlFile(ServerProvider test)
    {
        // The test range must not be null. An empty test range of (-1,-1) lies inside any range
        // whose Start is -1 or less.
        return Start <= test.Start && test.End <= End;
    }

    /// <summary>
    /// Gets a string representation of the range.
    /// </summary>
    /// <returns>A string representation of the range.</returns>
    public override string ToString()
    {
        // Start and End are read as DateTime ticks; a negative bound such as -1 is shown as its raw value.
        return string.Format(ViewTree.PublishGroup(76402), BoundValue(Start), BoundValue(End));
    }

    private static object BoundValue(long ticks)
    {
        return ticks < 0 ? (object)ticks : new DateTime(ticks);
    }

    /// <summary>
    /// Gets a string representation of the range.
    /// </summary>
    /// <returns>A string representation of the range.</returns>
    public string DisableDatabase()
    {
        // The ticks are taken as UTC and then shown in local time, so the day checks below use
        // local days.
        var localStart = DateTime.SpecifyKind(new DateTime(Start), DateTimeKind.Utc).ToLocalTime();
        var localEnd = DateTime.SpecifyKind(new DateTime(End), DateTimeKind.Utc).ToLocalTime();
        var culture = System.Globalization.CultureInfo.CurrentUICulture;

        // Handle times on the same day...
        if (MethodEditor.PublishGroup(localStart, localEnd))
            return string.Format(ViewTree.PublishGroup(12016), localStart.ToString(culture.DateTimeFormat.ShortDatePattern), localStart.ToString(culture.DateTimeFormat.ShortTimePattern));

        // Handle 24 hour+ ranges that take place across days...
        if (MethodEditor.PublishGroup(localStart.Date, localEnd.Date))
            return string.Format(ViewTree.PublishGroup(12031), localStart.ToString(culture.DateTimeFormat.ShortDatePattern), localStart.ToString(culture.DateTimeFormat.ShortTimePattern),
                localEnd.ToString(culture.DateTimeFormat.ShortTimePattern));

        // The range spans different local days, so both dates are shown.
        return string.Format(ViewTree.PublishGroup(12058), localStart.ToString(culture.DateTimeFormat.ShortDatePattern), localStart.ToString(culture.DateTimeFormat.ShortTimePattern),
            localEnd.ToString(culture.DateTimeFormat.ShortDatePattern), localEnd.ToString(culture.DateTimeFormat.ShortTimePattern));
    }
}
