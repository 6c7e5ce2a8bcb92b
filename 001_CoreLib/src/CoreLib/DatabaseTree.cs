/*
 * Three-member enum, values 0 to 2; PackageHelper passes it as its state argument.
 */
namespace CoreLib
{
    public enum DatabaseTree
    {
        colorInstance = 0, 
        nextAddress = 1, 
        rootNode = 2
    }
}
