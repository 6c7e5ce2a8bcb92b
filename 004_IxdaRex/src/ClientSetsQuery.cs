namespace IxdaRex
{
    /// <summary>
    /// What a licence window ended with: closed without a choice, a mode switch to save, a
    /// confirmed exit, a validated licence to apply, or every licence window cleared.
    /// </summary>
    public enum ClientSetsQuery
    {
        Cancel,
        Save,
        OK,
        isPortalLicense,
        LicenseCleared
    }
}
