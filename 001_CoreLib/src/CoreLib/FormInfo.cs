using System;

namespace CoreLib
{
    internal sealed class FormInfo
    {
        /// <summary>
        /// Returns null unless the exception is a LicenseServerException.
        /// </summary>
        internal static LicenseServerException PublishGroup(Exception colorInstance) => colorInstance as LicenseServerException;
    }
}
