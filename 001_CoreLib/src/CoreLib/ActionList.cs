namespace CoreLib
{
    internal sealed class ActionList
    {
        /// <summary>
        /// A new array of the given length.
        /// </summary>
        internal static double[] PublishGroup(int colorInstance) => new double[colorInstance];
    }
}
