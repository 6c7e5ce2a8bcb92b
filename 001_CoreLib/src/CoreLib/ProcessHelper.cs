using Seldevel.ExceptionManagement;

namespace CoreLib
{
    public enum ProcessHelper
    {
        /// <summary>
        /// Three values; 0 is the default.
        /// </summary>
        colorInstance = 0,
        nextAddress = 1,
        rootNode = 2,
    }
}
