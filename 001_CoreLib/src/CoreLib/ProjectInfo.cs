/*
 * Delegate notified with IFinalHopOnlyChangedArgs; ActivityInvoker exposes a matching FinalHopOnly
 * property.
 */
using Seldevel.Controller;
namespace CoreLib
{
    public delegate void ProjectInfo(IFinalHopOnlyChangedArgs finalHopOnly);
}
