namespace CoreLib
{
    internal sealed class ImageStack
    {
        /// <summary>
        /// The array's length; a null array throws NullReferenceException.
        /// </summary>
        internal static int PublishGroup(BitmapProvider[] colorInstance) => colorInstance.Length;
    }
}
