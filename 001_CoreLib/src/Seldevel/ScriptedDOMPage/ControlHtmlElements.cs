/*
 * Wraps AngleSharp select, checkable and radio inputs, buttons and range inputs as
 * ControlHtmlElement subclasses, exposing attribute-backed state as typed properties and raising
 * change events. The properties read and write DOM attributes directly, so the element itself
 * holds the state and the wrappers keep almost none. Several setters raise their events
 * themselves, while each ProcessMutation override first calls the base handler and then turns
 * incoming mutation records into the matching events. The select wrapper keeps a snapshot of its
 * options and last seen selected index, so CheckOptionsChanged can tell real changes from repeated
 * records.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using CoreLib;

namespace Seldevel.ScriptedDOMPage
{
    /// <summary>
    /// Tracks option list and selection changes for a wrapped select element; the snapshot fields
    /// are only updated inside CheckOptionsChanged.
    /// </summary>
    public class SelectControlHtmlElement : ControlHtmlElement
    {
        /// <summary>
        /// Starts at int.MaxValue, which no real index reaches, so the first CheckOptionsChanged
        /// always sees a difference. Example: with no option selected the index is -1, -1 !=
        /// MaxValue, so SelectedIndexChanged fires once and the field becomes -1.
        /// </summary>
        private int _lastSelectedIndexChange = int.MaxValue;
        /// <summary>
        /// Snapshot of the options from the last detected change, compared item by item with a
        /// fresh GetOptions result.
        /// </summary>
        private List<SelectOption> _lastOptions = new List<SelectOption>();

        public SelectControlHtmlElement(IHtmlElement htmlElement, NetworkType invokeOnUIThread) : base(htmlElement, invokeOnUIThread)
        {
            // Construction fails with ArgumentException when the helper returns null for the
            // element, so later property access can rely on the conversion used by HtmlElement.
            if (LineLayout.PublishGroup(htmlElement) == null)
            {
                throw new ArgumentException(ViewTree.PublishGroup(9675));
            }
        }

        public IHtmlSelectElement HtmlElement
        {
            get { return FunctionEventArgs.PublishGroup(base.HtmlElement); }
        }

        public event Action<SelectControlHtmlElement> OptionsChanged;
        public event Action<SelectControlHtmlElement> SelectedIndexChanged;
        public event Action<SelectControlHtmlElement, string> TextChanged;
        
        /// <summary>
        /// Builds a new list on every call by converting each option element, so callers get a
        /// snapshot that later DOM changes do not alter.
        /// </summary>
        public List<SelectOption> GetOptions()
        {
            var r = new List<SelectOption>();
            foreach (var lO in HtmlElement.Options)
            {
                r.Add(SelectOption.FromElement(lO));
            } 
            return r;
        }

        public int OptionCount
        {
            get { return HtmlElement.Options.Length; }
        }

        /// <summary>
        /// Editability is a boolean attribute: present means true, with the attribute name reused
        /// as its value; the setter touches the DOM only when the state really changes.
        /// </summary>
        public bool IsEditable
        {
            get { return HtmlElement.HasAttribute(ViewTree.PublishGroup(9626)); }
            set
            {
                if (IsEditable != value)
                {
                    if (value) HtmlElement.SetAttribute(ViewTree.PublishGroup(9626), ViewTree.PublishGroup(9626));
                    else HtmlElement.RemoveAttribute(ViewTree.PublishGroup(9626));
                }
            }
        }

        /// <summary>
        /// Adapts a callback typed for the base class to this class's event by wrapping it in a
        /// lambda.
        /// </summary>
        public void SubscribeSelectedIndexChange(Action<ControlHtmlElement> callback)
        {
            SelectedIndexChanged += c => callback(c);
        }

        /// <summary>
        /// Compares the current options against the snapshot, first by count and then pairwise with
        /// AreSame, and separately compares the selected index with the last one seen. Each kind of
        /// change raises its own event, but RaiseChanged runs at most once per call even when both
        /// changed.
        /// </summary>
        private void CheckOptionsChanged()
        {
            var lNew = GetOptions();
            var lChanged = false;
            if (lNew.Count != _lastOptions.Count)
            {
                lChanged = true;
            }
            else
            {
                for (int i = 0; i < lNew.Count; i++)
                {
                    if (!lNew[i].AreSame(_lastOptions[i])) lChanged = true;
                }
            }
            if (lChanged)
            {
                // The snapshot is replaced only on change, so the next comparison is against the
                // list that was last reported.
                _lastOptions = lNew;
                OptionsChanged?.Invoke(this);
            }

            // Reads SelectedOptionIndex, which rescans all options, so this check costs a full
            // pass over the list.
            var lSelectedChanged = _lastSelectedIndexChange != SelectedOptionIndex;
            if (lSelectedChanged)
            {
                _lastSelectedIndexChange = SelectedOptionIndex;
                SelectedIndexChanged?.Invoke(this);
                lChanged = true;
            }

            if (lChanged)
            {
                RaiseChanged();
            }
        }

        /// <summary>
        /// Value of the first option that carries the selection attribute, or null when no option
        /// has it.
        /// </summary>
        public string SelectionOptionValue
        {
            get
            {
                var lCollection = HtmlElement.Options;
                return lCollection.FirstOrDefault(o => o.HasAttribute(ViewTree.PublishGroup(9598)))?.Value;
            }
        }

        public string Text
        {
            // Returns an empty string instead of reading when HtmlElement is null; otherwise the
            // attribute value, which may itself be null if absent.
            get { return HtmlElement != null ? HtmlElement.GetAttribute(ViewTree.PublishGroup(9615)) : ""; }
            set
            {
                // The attribute write and both notifications happen only when the helper
                // comparison of old and new text passes.
                if (EditorStack.PublishGroup(Text, value))
                {
                    if (HtmlElement != null)
                    {
                        HtmlElement.SetAttribute(ViewTree.PublishGroup(9615), value);
                    }
                    TextChanged?.Invoke(this, value);
                    RaiseChanged();
                }
            }
        }

        public int SelectedOptionIndex
        {
            // FindIndex returns -1 when no option carries the attribute, so -1 means nothing is
            // selected.
            get { return HtmlElement.Options.ToList().FindIndex(o => o.HasAttribute(ViewTree.PublishGroup(9598))); }
            set
            {
                // Every option is visited: the one at value gets the attribute and all others lose
                // it. Example: three options and value 1 leave only option 1 marked; a value
                // outside 0..2, such as -1, clears all three.
                if (SelectedOptionIndex != value)
                {
                    for (var lIndex = 0; lIndex < HtmlElement.Options.Count(); lIndex++)
                    {
                        if (lIndex == value)
                            HtmlElement.Options.ElementAt(lIndex).SetAttribute(ViewTree.PublishGroup(9598), ViewTree.PublishGroup(9598));
                        else HtmlElement.Options.ElementAt(lIndex).RemoveAttribute(ViewTree.PublishGroup(9598));
                    }
                    SelectedIndexChanged?.Invoke(this);
                    RaiseChanged();
                }
            }
        }

        public override string Type
        {
            get { return ViewTree.PublishGroup(9643); }
        }

        /// <summary>
        /// Normalises the attribute name to lower case, skipping null because records for other
        /// mutation types carry no attribute name, then runs CheckOptionsChanged for the selection,
        /// type and other matching attribute cases.
        /// </summary>
        protected override void ProcessMutation(IMutationRecord record)
        {
            base.ProcessMutation(record);
            string lFieldName = record.AttributeName;
            switch (lFieldName)
            {
                // The null case keeps ToLower from being called on a missing attribute name.
                case null:
                    break;
                default:
                    lFieldName = lFieldName.ToLower();
                    break;
            }
            // Returning here means a selection-attribute record triggers only one
            // CheckOptionsChanged call.
            if (PathCollection.PublishGroup(lFieldName, ViewTree.PublishGroup(9598)))
            {
                CheckOptionsChanged();
                return;
            }

            if (PathCollection.PublishGroup(record.Type, ViewTree.PublishGroup(9656)) ||
                PathCollection.PublishGroup(record.AttributeName, ViewTree.PublishGroup(9598)) ||
                PathCollection.PublishGroup(record.AttributeName, ViewTree.PublishGroup(9505)))
            {
                CheckOptionsChanged();
            }

            if (PathCollection.PublishGroup(record.AttributeName?.ToLower(), ViewTree.PublishGroup(9626)))
            {
                CheckOptionsChanged();
            }
        }
    }

    /// <summary>
    /// Wraps an input element whose checked state is the presence of a boolean attribute.
    /// </summary>
    public class CheckableControlHtmlElement : ControlHtmlElement
    {
        public CheckableControlHtmlElement(IHtmlInputElement htmlElement, NetworkType invokeOnUIThread) : base(htmlElement, invokeOnUIThread)
        {
            // The constructor throws only when both helper comparisons of the input's type pass;
            // the radio subclass runs this check and then its own.
            if (EditorStack.PublishGroup(htmlElement.Type, ViewTree.PublishGroup(9781)))
            {
                if (EditorStack.PublishGroup(htmlElement.Type, ViewTree.PublishGroup(9798)))
                {
                    throw new ArgumentException(ViewTree.PublishGroup(9809));
                }
            }
        }

        public event Action<CheckableControlHtmlElement> IsCheckedStateChanged;

        public IHtmlInputElement HtmlElement
        {
            get { return OptionsResolver.PublishGroup(base.HtmlElement); }
        }

        /// <summary>
        /// The setter raises IsCheckedStateChanged and RaiseChanged itself, and ProcessMutation
        /// raises them again when a matching attribute record arrives.
        /// </summary>
        public bool IsChecked
        {
            get { return HtmlElement.HasAttribute(ViewTree.PublishGroup(9766)); }
            set
            {
                if (IsChecked != value)
                {
                    if (value) HtmlElement.SetAttribute(ViewTree.PublishGroup(9766), ViewTree.PublishGroup(9766));
                    else HtmlElement.RemoveAttribute(ViewTree.PublishGroup(9766));
                    IsCheckedStateChanged?.Invoke(this);
                    RaiseChanged();
                }
            }
        }

        public override string Type
        {
            get { return ViewTree.PublishGroup(9781); }
        }

        protected override void ProcessMutation(IMutationRecord record)
        {
            base.ProcessMutation(record);
            // Only records whose type matches the attribute-mutation id are examined, and only for
            // the checked attribute name.
            if (PathCollection.PublishGroup(record.Type, ViewTree.PublishGroup(9522)))
            {
                var lName = record.AttributeName;
                if (PathCollection.PublishGroup(lName, ViewTree.PublishGroup(9766)))
                {
                    IsCheckedStateChanged?.Invoke(this);
                    RaiseChanged();
                }
            }
        }
    }

    /// <summary>
    /// Adds group naming on top of the checkable wrapper; the constructor check runs after the base
    /// one has passed.
    /// </summary>
    public class RadioControlHtmlElement : CheckableControlHtmlElement
    {
        public RadioControlHtmlElement(IHtmlInputElement htmlElement, NetworkType invokeOnUIThread) : base(htmlElement, invokeOnUIThread)
        {
            if (EditorStack.PublishGroup(htmlElement.Type, ViewTree.PublishGroup(9798)))
            {
                throw new ArgumentException(ViewTree.PublishGroup(9928));
            }
        }

        public new IHtmlInputElement HtmlElement
        {
            get { return base.HtmlElement; }
        }

        /// <summary>
        /// The group maps onto the input's Name property and is written only when the helper
        /// comparison passes.
        /// </summary>
        public string GroupName
        {
            get { return HtmlElement.Name; }
            set
            {
                if (EditorStack.PublishGroup(GroupName, value))
                {
                    HtmlElement.Name = value;
                }
            }
        }

        public override string Type
        {
            get { return ViewTree.PublishGroup(9798); }
        }
    }

    /// <summary>
    /// Wraps either an input or a button element; Value and Click work with whichever form the
    /// element has.
    /// </summary>
    public class ButtonControlHtmlElement : ControlHtmlElement
    {
        public ButtonControlHtmlElement(IHtmlElement htmlElement, NetworkType invokeOnUIThread) :
            base(htmlElement, invokeOnUIThread)
        {
            // Throws when neither helper yields an element, or when the input form's type fails
            // the helper comparison, so an accepted element has at least one non-null form.
            if (EmulatorEventArgs.PublishGroup(htmlElement) == null && BuilderFactory.PublishGroup(htmlElement) == null ||
                EmulatorEventArgs.PublishGroup(htmlElement) != null && EditorStack.PublishGroup(EmulatorEventArgs.PublishGroup(htmlElement).Type, ViewTree.PublishGroup(10023)))
            {
                throw new ArgumentException(ViewTree.PublishGroup(10063));
            }
        }

        public event Action<ControlHtmlElement, string> ValueChanged;

        private IHtmlButtonElement AsButtonElement
        {
            get { return BuilderFactory.PublishGroup(HtmlElement) == null ? null : BuilderFactory.PublishGroup(HtmlElement); }
        }

        private IHtmlInputElement AsInputElement
        {
            get { return EmulatorEventArgs.PublishGroup(HtmlElement) == null ? null : EmulatorEventArgs.PublishGroup(HtmlElement); }
        }

        /// <summary>
        /// Input form reads the value attribute. Button form uses that attribute when it is
        /// non-empty and falls back to the text content otherwise, so a button with no value
        /// attribute reports its label.
        /// </summary>
        public string Value
        {
            get
            {
                if (AsInputElement != null) return AsInputElement.GetAttribute(ViewTree.PublishGroup(9615));

                if (!string.IsNullOrEmpty(AsButtonElement.GetAttribute(ViewTree.PublishGroup(9615))))
                    return AsButtonElement.GetAttribute(ViewTree.PublishGroup(9615));
                else return AsButtonElement.TextContent;
            }
            set
            {
                // Writes to the same place the getter reads from, so a later read returns the new
                // value, then raises ValueChanged without calling RaiseChanged.
                if (EditorStack.PublishGroup(Value, value))
                {
                    if (AsInputElement != null)
                    {
                        AsInputElement.SetAttribute(ViewTree.PublishGroup(9615), value);
                    }
                    else if (!string.IsNullOrEmpty(AsButtonElement.GetAttribute(ViewTree.PublishGroup(9615))))
                    {
                        AsButtonElement.SetAttribute(ViewTree.PublishGroup(9615), value);
                    }
                    else AsButtonElement.TextContent = value;

                    ValueChanged?.Invoke(this, value);
                }
            }
        }

        public override string Type
        {
            get { return ViewTree.PublishGroup(10023); }
        }

        /// <summary>
        /// Both calls use null-conditional access, so only the form that exists is clicked.
        /// </summary>
        public void Click()
        {
            AsInputElement?.DoClick();
            AsButtonElement?.DoClick();
        }

        /// <summary>
        /// A value attribute record raises ValueChanged and returns; a record of the other matching
        /// type, such as a content change, also raises it with the recomputed Value.
        /// </summary>
        protected override void ProcessMutation(IMutationRecord record)
        {
            base.ProcessMutation(record);
            if (PathCollection.PublishGroup(record.Type, ViewTree.PublishGroup(9522)))
            {
                var lName = record.AttributeName;
                if (PathCollection.PublishGroup(lName, ViewTree.PublishGroup(9615)))
                {
                    ValueChanged?.Invoke(this, Value);
                    return;
                }
            }
            if (PathCollection.PublishGroup(record.Type, ViewTree.PublishGroup(10036)))
            {
                ValueChanged?.Invoke(this, Value);
            }
        }
    }

    /// <summary>
    /// Wraps a range input whose min, max, step and value are float attributes; the four callbacks
    /// are public delegate fields, not events.
    /// </summary>
    public class RangeControlHtmlElement : ControlHtmlElement
    {
        public Action<RangeControlHtmlElement, float> MinChanged;
        public Action<RangeControlHtmlElement, float> MaxChanged;
        public Action<RangeControlHtmlElement, float> StepChanged;
        public Action<RangeControlHtmlElement, float> ValueChanged;
        
        /// <summary>
        /// No validation is done here, unlike the other wrappers.
        /// </summary>
        public RangeControlHtmlElement(IHtmlInputElement htmlElement, NetworkType invokeOnUIThread) : base(htmlElement, invokeOnUIThread)
        {
        }

        public IHtmlInputElement HtmlElement
        {
            get { return OptionsResolver.PublishGroup(base.HtmlElement); }
        }

        /// <summary>
        /// Parsing uses the invariant culture, so the attribute must hold a number in that format.
        /// Example: "0.5" reads as 0.5f on any machine locale, and the setter writes 0.5f back as
        /// "0.5".
        /// </summary>
        public float Min
        {
            get { return float.Parse(HtmlElement.GetAttribute(ViewTree.PublishGroup(10207)), NumberStyles.Float, CultureInfo.InvariantCulture); }
            set
            {
                // HasAttribute is tested first so a missing attribute is written without calling
                // the getter, which would try to parse an absent value.
                if (!HtmlElement.HasAttribute(ViewTree.PublishGroup(10207)) || Min != value)
                {
                    HtmlElement.SetAttribute(ViewTree.PublishGroup(10207), value.ToString(CultureInfo.InvariantCulture));
                }
            }
        }

        public float Max
        {
            get { return float.Parse(HtmlElement.GetAttribute(ViewTree.PublishGroup(10214)), NumberStyles.Float, CultureInfo.InvariantCulture); }
            set
            {
                if (!HtmlElement.HasAttribute(ViewTree.PublishGroup(10214)) || Max != value)
                {
                    HtmlElement.SetAttribute(ViewTree.PublishGroup(10214), value.ToString(CultureInfo.InvariantCulture));
                }
            }
        }

        public float Step
        {
            get { return float.Parse(HtmlElement.GetAttribute(ViewTree.PublishGroup(10221)), NumberStyles.Float, CultureInfo.InvariantCulture); }
            set
            {
                if (!HtmlElement.HasAttribute(ViewTree.PublishGroup(10221)) || Step != value)
                {
                    HtmlElement.SetAttribute(ViewTree.PublishGroup(10221), value.ToString(CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// Setters here raise no callbacks; the matching delegate is invoked only when
        /// ProcessMutation sees the attribute record.
        /// </summary>
        public float Value
        {
            get { return float.Parse(HtmlElement.GetAttribute(ViewTree.PublishGroup(9615)), NumberStyles.Float, CultureInfo.InvariantCulture); }
            set
            {
                if (!HtmlElement.HasAttribute(ViewTree.PublishGroup(9615)) || Value != value)
                {
                    HtmlElement.SetAttribute(ViewTree.PublishGroup(9615), value.ToString(CultureInfo.InvariantCulture));
                }
            }
        }

        public override string Type
        {
            get { return ViewTree.PublishGroup(10230); }
        }

        /// <summary>
        /// The else-if chain means each attribute record invokes at most one of the four callbacks,
        /// passing the value parsed again from the DOM.
        /// </summary>
        protected override void ProcessMutation(IMutationRecord record)
        {
            base.ProcessMutation(record);
            if (PathCollection.PublishGroup(record.Type, ViewTree.PublishGroup(9522)))
            {
                var lName = record.AttributeName;

                if (PathCollection.PublishGroup(lName, ViewTree.PublishGroup(10207)))
                {
                    MinChanged?.Invoke(this, Min);
                }
                else if (PathCollection.PublishGroup(lName, ViewTree.PublishGroup(10214)))
                {
                    MaxChanged?.Invoke(this, Max);
                }
                else if (PathCollection.PublishGroup(lName, ViewTree.PublishGroup(10221)))
                {
                    StepChanged?.Invoke(this, Step);
                }
                else if (PathCollection.PublishGroup(lName, ViewTree.PublishGroup(9615)))
                {
                    ValueChanged?.Invoke(this, Value);
                }
            }
        }
    }
}
