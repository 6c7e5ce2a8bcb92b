/*
 * NotSpecified is 0, so it is the value an unassigned DisplayFormat field holds.
 */
namespace MetaUI;

public enum DisplayFormat
{
    NotSpecified,
    Milliseconds,
    DisplayTime
}
