namespace CoreLib
{
    internal sealed class PathFactory
    {
        /// <summary>
        /// Returns null instead of throwing when the object is not a HostStatDefSurrogate.
        /// </summary>
        internal static HostStatDefSurrogate PublishGroup(object colorInstance) => colorInstance as HostStatDefSurrogate;
    }
}
