namespace CoreLib
{
    internal sealed class PackageSite
    {
        /// <summary>
        /// The session record as the session database it is.
        /// </summary>
        internal static Activator PublishGroup(ActivityInvoker colorInstance) => (Activator)colorInstance;
    }
}
