/*
 * Two-member enum with explicit values 0 and 1.
 */
namespace CoreLib
{
    public enum DriveInvoker
    {
        colorInstance = 0,
        nextAddress = 1
    }
}
