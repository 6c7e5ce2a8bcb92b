// Stand-in for the LiteHtmlSharp HTML renderer (not served by any registry). A renderer is not
// rebuilt here: the container keeps the HTML it is given, offers each element the page hosts a
// control for (input, select, ...) to its callbacks, and lays nothing out.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace LiteHtmlSharp
{
    /// <summary>The box of an element after layout; without layout every box is empty.</summary>
    public class ElementInfo
    {
        public int PosX;
        public int PosY;
        public int Width;
        public int Height;
    }

    public class Document
    {
        internal readonly Dictionary<int, ElementInfo> Elements = new Dictionary<int, ElementInfo>();

        public ElementInfo GetElementInfo(int ident) => Elements.TryGetValue(ident, out var info) ? info : null;

        /// <summary>Raised when a page has been read and its elements' boxes are to be placed.</summary>
        public event Action ViewElementsNeedLayout;

        internal void OnViewElementsNeedLayout() => ViewElementsNeedLayout?.Invoke();

        /// <summary>Lays the page out at the width; nothing is laid out, so the page has no height.</summary>
        public int Render(int maxWidth) => 0;

        public int Height() => 0;
    }

    /// <summary>A width and a height.</summary>
    public struct LiteHtmlSize
    {
        public double Width;
        public double Height;

        public LiteHtmlSize(double width, double height)
        {
            Width = width;
            Height = height;
        }
    }

    public class Container
    {
        static readonly Regex tag = new Regex(@"<([a-zA-Z][a-zA-Z0-9]*)([^>]*)>");
        static readonly Regex attribute = new Regex(@"([^\s=/]+)\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))");

        public Func<string, bool> ShouldCreateElementCallback;

        /// <summary>Gets the tag, its attributes as name=value lines and its box; returns the control ident, or 0.</summary>
        public Func<string, string, ElementInfo, int> CreateElementCallback;

        public event Action<string> AnchorClicked;

        public Document Document { get; } = new Document();

        public string Html { get; private set; }

        public virtual void Render(string html)
        {
            Html = html ?? string.Empty;
            Document.Elements.Clear();
            foreach (Match match in tag.Matches(Html))
            {
                var name = match.Groups[1].Value;
                if (ShouldCreateElementCallback == null || !ShouldCreateElementCallback(name))
                    continue;
                var attributes = string.Join("\n", attribute.Matches(match.Groups[2].Value).Cast<Match>()
                    .Select(a => a.Groups[1].Value + "=" + a.Groups[2].Value + a.Groups[3].Value + a.Groups[4].Value));
                var info = new ElementInfo();
                int ident = CreateElementCallback?.Invoke(name, attributes, info) ?? 0;
                if (ident != 0)
                    Document.Elements[ident] = info;
            }
            Document.OnViewElementsNeedLayout();
        }

        /// <summary>Passes a click on a link to the AnchorClicked handlers.</summary>
        public void OnAnchorClicked(string url) => AnchorClicked?.Invoke(url);
    }

    /// <summary>A container that knows the size of the view it is shown in.</summary>
    public class ViewportContainer : Container
    {
        public LiteHtmlSize Size { get; set; }
    }
}
