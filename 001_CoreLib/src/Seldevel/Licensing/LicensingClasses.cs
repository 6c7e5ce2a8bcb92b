/*
 * Two classes, each holding public integer fields with fixed codes: one set for license types and
 * one for subscription statuses.
 */
namespace Seldevel.Licensing
{
    public class LicenseTypeShim
    {
        public int Free = 100;
        public int Standard = 1;
        public int Professional = 3;
    }
    
    public class SubscriptionStatusShim
    {
        public int Terminated = 0;
        public int Active = 1;
        public int Failed = 3;
        public int Cancelled = 2;
        public int ExpiredNoServer = 4;
    }
}
