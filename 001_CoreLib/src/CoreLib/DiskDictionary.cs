/*
 * Enum naming Left, Center and Right positions as 0, 1 and 2.
 */
namespace CoreLib
{
    public enum DiskDictionary
    {
        Left = 0,
        Center = 1,
        Right = 2
    }
}
