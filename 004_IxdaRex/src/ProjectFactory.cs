using System;

namespace IxdaRex
{
    /// <summary>
    /// The service host's view of the process it configures.
    /// </summary>
    internal static class ProjectFactory
    {
        /// <summary>
        /// The exit code the process has so far.
        /// </summary>
        internal static int PublishGroup()
        {
            return Environment.ExitCode;
        }
    }
}
