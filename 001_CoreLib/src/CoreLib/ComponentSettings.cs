/*
 * Plain two-member enum whose values are explicitly 0 and 1.
 */
namespace CoreLib
{
    public enum ComponentSettings
    {
        colorInstance = 0,
        nextAddress = 1,
    }
}
