/*
 * Delegate with no return value that receives a single ControlConverter argument.
 */
namespace CoreLib
{
    public delegate void DiskInfo(ControlConverter args);
}
