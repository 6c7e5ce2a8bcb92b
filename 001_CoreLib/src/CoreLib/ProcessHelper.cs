/*
 * Enum distinguishing IP4 and IP6, with Ambiguous as the zero default.
 */
using Seldevel.ExceptionManagement;

namespace CoreLib
{
    public enum ProcessHelper
    {
        Ambiguous = 0,
        IP4 = 1,
        IP6 = 2,
    }
}
