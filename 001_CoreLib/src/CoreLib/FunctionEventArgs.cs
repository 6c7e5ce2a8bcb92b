using AngleSharp.Html.Dom;

namespace CoreLib
{
    internal sealed class FunctionEventArgs
    {
        /// <summary>
        /// Direct cast to IHtmlSelectElement; a mismatched element throws InvalidCastException.
        /// </summary>
        internal static IHtmlSelectElement PublishGroup(IHtmlElement colorInstance) => (IHtmlSelectElement)colorInstance;
    }
}
