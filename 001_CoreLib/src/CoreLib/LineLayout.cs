using AngleSharp.Html.Dom;

namespace CoreLib
{
    internal sealed class LineLayout
    {
        /// <summary>
        /// Returns null instead of throwing when the element is not a select element.
        /// </summary>
        internal static IHtmlSelectElement PublishGroup(IHtmlElement colorInstance) => colorInstance as IHtmlSelectElement;
    }
}
