/*
 * Wires an editable ComboBox so that typed or picked text goes through a callback that may rewrite
 * it. PublishGroup hooks selection, focus and key events. Their handlers share the captured
 * lastKey and textOnFocus locals. Each path ends in applyContent, which calls the callback; a
 * non-null result is written back and fully selected in the inner text box that GetEditableTextBox
 * finds.
 */
using Utils;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.CSharp.RuntimeBinder;

namespace IxdaRex
{
    static class AspectInfo
    {
        /// <summary>
        /// Receives the proposed text and returns the text to show; returning null leaves the combo
        /// box unchanged.
        /// </summary>
        public delegate string QueueToken (string newContent, bool reset = false);

        /// <summary>
        /// Dynamic member-access site built on first use, then shared by every combo box passed to
        /// GetEditableTextBox.
        /// </summary>
        private static CallSite<Func<CallSite, object, object>> s_editableTextBoxSite;

        public static void PublishGroup (this ComboBox comboBox, AspectInfo.QueueToken contentChanged)
        {
            // Captured by the handlers below: the key last released and the text the box held when
            // keyboard focus arrived.
            Key lastKey = Key.None;
            string textOnFocus = string.Empty;

            Action<string, bool> applyContent = (content, reset) =>
            {
                string newText = contentChanged(content, false);
                if (newText != null)
                {
                    comboBox.Text = newText;
                    GetEditableTextBox(comboBox).SelectAll();
                }
            };

            comboBox.SelectionChanged += (sender, e) =>
            {
                // Only picks made with the drop-down open, or after Up or Down was the last key
                // released, are forwarded.
                if (comboBox.IsDropDownOpen || lastKey == Key.Up || lastKey == Key.Down)
                {
                    if (e.AddedItems.Count > 0)
                    {
                        string content = ((ComboBoxItem)e.AddedItems[0]).Content.ToString();
                        applyContent(content, false);
                    }
                }
            };
            comboBox.GotKeyboardFocus += (sender, e) =>
            {
                textOnFocus = comboBox.Text;
            };
            comboBox.LostKeyboardFocus += (sender, e) =>
            {
                if (!comboBox.IsFocused)
                {
                    // The text held at focus time and the current text go to
                    // PcitureTable.PublishGroup, and only a true result sends the current text on.
                    if (PcitureTable.PublishGroup(textOnFocus, comboBox.Text))
                        applyContent(comboBox.Text, false);
                }
            };
            comboBox.PreviewKeyUp += (sender, e) =>
            {
                lastKey = e.Key;
            };
            comboBox.PreviewKeyDown += (sender, e) =>
            {
                // Any key press closes the drop-down.
                comboBox.IsDropDownOpen = false;
            };
            comboBox.KeyUp += (sender, e) =>
            {
                // Return and Escape both submit the current text through applyContent.
                if (e.Key == Key.Return)
                {
                    applyContent(comboBox.Text, true);
                    return;
                }
                if (e.Key == Key.Escape)
                    applyContent(comboBox.Text, true);
            };
        }

        private static TextBox GetEditableTextBox (ComboBox comboBox)
        {
            if (s_editableTextBoxSite == null)
            {
                // The member name comes from MemoryConverter.PublishGroup; the site is created
                // once and reused on later calls.
                s_editableTextBoxSite = CallSite<Func<CallSite, object, object>>.Create(
                    Microsoft.CSharp.RuntimeBinder.Binder.GetMember(CSharpBinderFlags.None, MemoryConverter.PublishGroup(47998), typeof(AspectInfo),
                        new[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
            }
            // ExposedObject wraps the combo box so the dynamic lookup can reach its non-public
            // members; a result that is not a TextBox gives null.
            object exposed = ExposedObject.Exposed.From(comboBox);
            return s_editableTextBoxSite.Target(s_editableTextBoxSite, exposed) as TextBox;
        }
    }
}
