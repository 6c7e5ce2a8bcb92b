/*
 * Four states that cross pass or fail with changed or unchanged; the Display names give the
 * user-facing labels, and PassUnchanged is 0.
 */
using System.ComponentModel.DataAnnotations;

namespace Seldevel.Alerts;

public enum ConditionTriggeredState
{
    [Display(Name = "Passing")]
    PassUnchanged,

    [Display(Name = "Started Passing")]
    PassChanged,

    [Display(Name = "Failing")]
    FailUnchanged,

    [Display(Name = "Started Failing")]
    FailChanged
}
