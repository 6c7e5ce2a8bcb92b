using Seldevel.Licensing;

namespace IxdaRex
{
    /// <summary>
    /// The message that the licence in force has changed.
    /// </summary>
    public class DomainInfo
    {
        public DomainInfo(ILicense license)
        {
            License = license;
        }

        public ILicense License { get; }
    }
}
