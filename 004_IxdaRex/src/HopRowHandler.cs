/*
 * A callback type that receives a single HopRow.
 */
namespace IxdaRex
{
    public delegate void HopRowHandler(IxdaRex.WPF.HopRow row);
}
