namespace CoreLib
{
    internal sealed class ActionProvider
    {
        /// <summary>
        /// The array's length; a null array throws NullReferenceException.
        /// </summary>
        internal static int PublishGroup<T>(T[] colorInstance) => colorInstance.Length;
    }
}
