/*
 * Wraps a failed license server call in an exception with a fixed message.
 */
using System;

namespace CoreLib
{
    public class LicenseServerException : Exception
    {
        public LicenseServerException(Exception innerException) : base(ViewTree.PublishGroup(60392), innerException) { }
    }
}
