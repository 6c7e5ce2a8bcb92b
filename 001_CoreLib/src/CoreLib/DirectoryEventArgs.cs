/*
 * Three-member enum with explicit values 0, 1 and 2.
 */
namespace CoreLib
{
    public enum DirectoryEventArgs
    {
        colorInstance = 0,
        nextAddress = 1,
        rootNode = 2,
    }
}
