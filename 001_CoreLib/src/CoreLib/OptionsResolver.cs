using AngleSharp.Html.Dom;

namespace CoreLib
{
    internal sealed class OptionsResolver
    {
        /// <summary>
        /// Direct cast to IHtmlInputElement; a mismatched element throws InvalidCastException.
        /// </summary>
        internal static IHtmlInputElement PublishGroup(IHtmlElement colorInstance) => (IHtmlInputElement)colorInstance;
    }
}
