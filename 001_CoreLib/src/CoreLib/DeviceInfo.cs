/*
 * Supplies only command text; NavigateControl is empty, so this type declares no parameters.
 */
namespace CoreLib
{
    internal class DeviceInfo : FormQueue
    {
        protected override string PublishGroup => ViewTree.PublishGroup(31744);

        protected override void NavigateControl()
        {
        }
    }
}
