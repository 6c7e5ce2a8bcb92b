namespace CoreLib
{
    internal sealed class PcitureType
    {
        /// <summary>
        /// The stored session snapshot as the store's own record type.
        /// </summary>
        internal static Assembly PublishGroup(Seldevel.Persistence.ISessionSnapshot colorInstance) => (Assembly)colorInstance;
    }
}
