using System;

namespace Seldevel.Licensing
{
    /// <summary>The licence in force is not valid.</summary>
    public class LicenseInvalidException : Exception
    {
        public LicenseInvalidException(string message) : base(message) { }
    }

    /// <summary>A downloaded update failed its checksum.</summary>
    public class CheckSumVerificationFailedException : Exception
    {
        public CheckSumVerificationFailedException(string message) : base(message) { }
    }

    /// <summary>The feature asked for is not part of this product version.</summary>
    public class FeatureUnavailableInThisProductVersionException : Exception
    {
        public FeatureUnavailableInThisProductVersionException(string message) : base(message) { }
    }

    /// <summary>A licence could not be applied.</summary>
    public class ApplyLicenseException : Exception
    {
        public ApplyLicenseException(string message, Exception innerException) : base(message, innerException) { }
    }
}
