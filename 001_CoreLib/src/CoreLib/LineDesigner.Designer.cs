using AngleSharp.Dom.Html;

namespace CoreLib
{
    internal sealed class LineDesigner
    {
        internal static IHtmlTextAreaElement colorInstance;
    }
}
