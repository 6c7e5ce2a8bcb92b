/*
 * Returns the object as an AngleSharp IHtmlInputElement, or null when it is null or another kind
 * of object, without throwing.
 */
using ScreenResources;
using AngleSharp.Html.Dom;

namespace CoreLib
{
    internal sealed class EmulatorEventArgs
    {
        internal static AngleSharp.Html.Dom.IHtmlInputElement PublishGroup(object colorInstance)
        {
            return colorInstance as IHtmlInputElement;
        }
    }
}
