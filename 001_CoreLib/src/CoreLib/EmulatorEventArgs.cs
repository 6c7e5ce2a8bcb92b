using ScreenResources;
using AngleSharp.Dom.Html;

namespace CoreLib
{
    internal sealed class EmulatorEventArgs
    {
        internal static AngleSharp.Dom.Html.IHtmlInputElement PublishGroup(object colorInstance)
        {
            // Returns null instead of throwing when the object does not implement
            // IHtmlInputElement.
            return colorInstance as IHtmlInputElement;
        }
    }
}
