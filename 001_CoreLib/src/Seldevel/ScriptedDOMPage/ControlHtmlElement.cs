using System;
using System.Threading;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using CoreLib;
using LiteHtmlSharp;

namespace Seldevel.ScriptedDOMPage
{
    /// <summary>
    /// Where a control's element was last laid out.
    /// </summary>
    public struct ControlElementPosition
    {
        public ControlElementPosition(int x, int y) { X = x; Y = y; }
        public int X { get; }
        public int Y { get; }
        public static bool operator ==(ControlElementPosition a, ControlElementPosition b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(ControlElementPosition a, ControlElementPosition b) => !(a == b);
        public override bool Equals(object obj) => obj is ControlElementPosition p && p == this;
        public override int GetHashCode() => X * 397 ^ Y;
    }

    /// <summary>
    /// The size a control's element got in the last layout.
    /// </summary>
    public struct ControlElementSize
    {
        public ControlElementSize(int width, int height) { Width = width; Height = height; }
        public int Width { get; }
        public int Height { get; }
        public static bool operator ==(ControlElementSize a, ControlElementSize b) => a.Width == b.Width && a.Height == b.Height;
        public static bool operator !=(ControlElementSize a, ControlElementSize b) => !(a == b);
        public override bool Equals(object obj) => obj is ControlElementSize s && s == this;
        public override int GetHashCode() => Width * 397 ^ Height;
    }

    /// <summary>
    /// One option of a select element, as read at one moment.
    /// </summary>
    public class SelectOption
    {
        public string Text { get; set; }
        public string Value { get; set; }
        public bool Disabled { get; set; }
        public bool Selected { get; set; }

        public static SelectOption FromElement(IHtmlOptionElement option)
        {
            return new SelectOption { Text = option.Text, Value = option.Value, Disabled = option.IsDisabled, Selected = option.HasAttribute("selected") };
        }

        public bool AreSame(SelectOption other)
        {
            return other != null && Text == other.Text && Value == other.Value && Disabled == other.Disabled && Selected == other.Selected;
        }
    }

    /// <summary>
    /// A form element of the scripted page that a native control stands over. Each one marks its
    /// element with a data-control-ident attribute, by which the HTML container and the page find
    /// it; changes to the element reach <see cref="ProcessMutation"/> on the invoker's thread.
    /// </summary>
    public abstract class ControlHtmlElement
    {
        private static int lastIdent;
        private readonly NetworkType invokeOnUIThread;
        private ControlElementPosition position;
        private ControlElementSize size;

        protected ControlHtmlElement(IHtmlElement htmlElement, NetworkType invokeOnUIThread)
        {
            HtmlElement = htmlElement;
            this.invokeOnUIThread = invokeOnUIThread;
            LiteHtmlTagIdent = Interlocked.Increment(ref lastIdent);
            htmlElement.SetAttribute("data-control-ident", LiteHtmlTagIdent.ToString());
            htmlElement.AddEventListener("click", (sender, ev) => Clicked?.Invoke(this));
            htmlElement.AddEventListener("focus", (sender, ev) => GainedFocus?.Invoke(this));
            new MutationObserver(OnMutation).Connect(htmlElement, childList: true, subtree: true, attributes: true);
        }

        public event Action<ControlHtmlElement> Clicked;
        public event Action<ControlHtmlElement> Changed;
        public event Action<ControlHtmlElement> GainedFocus;
        public event Action<ControlHtmlElement> IsDisabledStateChanged;
        public event Action<ControlHtmlElement> RemovedFromDom;
        public event Action<ControlHtmlElement, ControlElementPosition> RenderedPositionChanged;
        public event Action<ControlHtmlElement, ControlElementSize> SizeChanged;
        public event Action<ControlHtmlElement, IHtmlElement, string> AttributeChanged;

        public IHtmlElement HtmlElement { get; }
        public int LiteHtmlTagIdent { get; }
        public Container LiteHtmlContainer { get; set; }
        public abstract string Type { get; }
        public string ID => HtmlElement.Id;
        public string OnChangeExpression => HtmlElement.GetAttribute("onchange");
        public string OnClickExpression => HtmlElement.GetAttribute("onclick");
        public bool IsDisabled => HtmlElement.HasAttribute("disabled");
        public ControlElementSize Size => size;

        public void Focus() => HtmlElement.DoFocus();
        public void Blur() => HtmlElement.DoBlur();

        /// <summary>
        /// Moves the control to the box its element got in the last layout.
        /// </summary>
        public void SetRect(int x, int y, int width, int height)
        {
            var newPosition = new ControlElementPosition(x, y);
            var newSize = new ControlElementSize(width, height);
            if (newPosition != position)
            {
                position = newPosition;
                RenderedPositionChanged?.Invoke(this, position);
            }
            if (newSize != size)
            {
                size = newSize;
                SizeChanged?.Invoke(this, size);
            }
        }

        public void DoAttributeChanged(ControlHtmlElement control, IHtmlElement element, string attributeName)
        {
            AttributeChanged?.Invoke(control, element, attributeName);
        }

        public void TriggerRemovedFromDom()
        {
            RemovedFromDom?.Invoke(this);
        }

        protected void RaiseChanged()
        {
            Changed?.Invoke(this);
        }

        protected virtual void ProcessMutation(IMutationRecord record)
        {
            if (record.AttributeName == "disabled")
                IsDisabledStateChanged?.Invoke(this);
        }

        private void OnMutation(IMutationRecord[] records, MutationObserver observer)
        {
            Action process = () => { foreach (var record in records) ProcessMutation(record); };
            if (invokeOnUIThread == null)
                process();
            else
                invokeOnUIThread(process);
        }
    }

    /// <summary>
    /// A text input (text, password, number, file) or a textarea.
    /// </summary>
    public class TextBoxControlHtmlElement : ControlHtmlElement
    {
        public TextBoxControlHtmlElement(IHtmlElement htmlElement, NetworkType invokeOnUIThread) : base(htmlElement, invokeOnUIThread)
        {
        }

        public event Action<TextBoxControlHtmlElement, string> TextChanged;
        public event Action<TextBoxControlHtmlElement, string> PlaceHolderChanged;

        public bool IsTextArea => HtmlElement is IHtmlTextAreaElement;

        public string InputType => (HtmlElement as IHtmlInputElement)?.Type;

        public string Placeholder => HtmlElement.GetAttribute("placeholder");

        public string Text
        {
            get { return IsTextArea ? ((IHtmlTextAreaElement)HtmlElement).Value : HtmlElement.GetAttribute("value") ?? ""; }
            set
            {
                if (Text == value)
                    return;
                if (IsTextArea)
                    ((IHtmlTextAreaElement)HtmlElement).Value = value;
                else
                    HtmlElement.SetAttribute("value", value);
                TextChanged?.Invoke(this, value);
                RaiseChanged();
            }
        }

        public override string Type => IsTextArea ? "textarea" : InputType;

        protected override void ProcessMutation(IMutationRecord record)
        {
            base.ProcessMutation(record);
            if (record.AttributeName == "value" || record.Type == "childList" && IsTextArea)
            {
                TextChanged?.Invoke(this, Text);
                RaiseChanged();
            }
            else if (record.AttributeName == "placeholder")
            {
                PlaceHolderChanged?.Invoke(this, Placeholder);
            }
        }
    }
}
