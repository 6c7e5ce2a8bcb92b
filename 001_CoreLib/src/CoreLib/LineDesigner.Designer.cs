using AngleSharp.Html.Dom;

namespace CoreLib
{
    internal sealed class LineDesigner
    {
        internal static IHtmlTextAreaElement colorInstance;
    }
}
