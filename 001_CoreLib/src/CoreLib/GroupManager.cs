namespace CoreLib
{
    internal sealed class GroupManager
    {
        /// <summary>
        /// Resets the variable to the default value of ConnectionSet.
        /// </summary>
        internal static void PublishGroup(ref ConnectionSet colorInstance)
        {
            colorInstance = default(ConnectionSet);
        }
    }

    internal sealed class FunctionManager
    {
        /// <summary>
        /// Resets the variable to the default value of StubType.
        /// </summary>
        internal static void PublishGroup(ref StubType colorInstance)
        {
            colorInstance = default(StubType);
        }
    }
}
