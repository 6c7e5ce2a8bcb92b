// Stand-in for LiteHtmlSharp.Wpf (not served by any registry). A renderer is not rebuilt: the
// panel sits in its scroll viewer and holds the controls the page asks for, the container keeps
// the page's styles and fonts, and nothing is laid out or drawn.
using System;
using System.Windows;
using System.Windows.Controls;

namespace LiteHtmlSharp.Wpf
{
    /// <summary>
    /// Where a page's files (images, scripts, styles) come from.
    /// </summary>
    public interface IResourceLoader
    {
        byte[] GetResourceBytes(string resource);

        string GetResourceString(string resource);
    }

    public class WpfContainer : ViewportContainer
    {
        /// <summary>
        /// The styles and the loader are what a renderer would lay the page out with; nothing is
        /// laid out here.
        /// </summary>
        public WpfContainer(string masterCss, IResourceLoader loader)
        {
        }

        /// <summary>
        /// Gives the file of a font by its name.
        /// </summary>
        public Func<string, string> FontAbsolutePathDelegate { get; set; }

        public string DefaultFontName { get; set; }

        public int DefaultFontSize { get; set; }
    }

    /// <summary>
    /// Shows a container's page inside a scroll viewer.
    /// </summary>
    public class LiteHtmlPanel : Canvas, IDisposable
    {
        private readonly ScrollViewer host;

        public LiteHtmlPanel(ScrollViewer host, WpfContainer container, bool flag)
        {
            this.host = host;
            Container = container;
            Container.AnchorClicked += OnAnchorClicked;
            host.Content = this;
        }

        public LiteHtmlPanel(ScrollViewer host, string masterCss, IResourceLoader loader, bool flag)
            : this(host, new WpfContainer(masterCss, loader), flag)
        {
        }

        public WpfContainer Container { get; }

        /// <summary>The native input controls of the page, by the id of their tag.</summary>
        public InputCollection Inputs { get; } = new InputCollection();

        /// <summary>Whether the page takes the whole height of its view; nothing is laid out.</summary>
        public void SetViewport(bool fullHeight)
        {
        }

        public event Action<string> LinkClicked;

        public void AddChildControl(UIElement control)
        {
            Children.Add(control);
        }

        public void RemoveChildControl(UIElement control)
        {
            Children.Remove(control);
        }

        public void Dispose()
        {
            Container.AnchorClicked -= OnAnchorClicked;
            if (host.Content == this)
                host.Content = null;
        }

        private void OnAnchorClicked(string url)
        {
            LinkClicked?.Invoke(url);
        }
    }

    /// <summary>A native input control of a page: its text box or its button.</summary>
    public class Input
    {
        public TextBox TextBox { get; set; }

        public Button Button { get; set; }
    }

    /// <summary>
    /// The native input controls of a page. A tag asked for gets its controls on first ask.
    /// </summary>
    public class InputCollection
    {
        private readonly System.Collections.Generic.Dictionary<string, Input> inputs = new System.Collections.Generic.Dictionary<string, Input>();

        public Input GetInputByTagID(string id)
        {
            if (!inputs.TryGetValue(id, out var input))
                inputs[id] = input = new Input { TextBox = new TextBox(), Button = new Button() };
            return input;
        }
    }
}
