/*
 * A Slider that shows its drag tooltip as a formatted local time instead of a raw number.
 * PublishGroup sets Maximum from the current time. AutoToolTip reaches the base class's private
 * tooltip by reflection. The drag overrides rewrite that tooltip's content after the base has
 * filled it in.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Utils;

namespace IxdaRex
{
    internal class ImageEventArgs : Slider
    {
        private ToolTip m_tooltip;
        private bool m_updateView = true;

        public ImageEventArgs ()
        {
        }

        public void PublishGroup ()
        {
            this.Maximum = SelectionContextSymbolDictionary.FindXmlFile(DateTime.Now);
        }

        public bool UpdateView
        {
            get { return m_updateView; }
            set { m_updateView = value; }
        }

        public ToolTip AutoToolTip
        {
            get
            {
                // Reads a non-public Slider field named by MemoryConverter.PublishGroup; the value
                // is kept only once it is non-null, so a failed lookup is tried again on the next
                // access.
                if (m_tooltip == null)
                    m_tooltip = typeof(Slider).GetField(MemoryConverter.PublishGroup(13498), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(this) as ToolTip;
                return m_tooltip;
            }
        }

        protected override void OnThumbDragStarted (DragStartedEventArgs e)
        {
            // The base runs first so the tooltip already holds the value text that
            // UpdateToolTipContent converts.
            base.OnThumbDragStarted(e);
            UpdateToolTipContent();
        }

        protected override void OnThumbDragDelta (DragDeltaEventArgs e)
        {
            base.OnThumbDragDelta(e);
            UpdateToolTipContent();
        }

        protected override void OnThumbDragCompleted (DragCompletedEventArgs e)
        {
            base.OnThumbDragCompleted(e);
        }

        private void UpdateToolTipContent ()
        {
            try
            {
                // The content text, with one substring removed, is parsed as a 64-bit number,
                // turned into a DateTime and shown in local time, and a null formatted result
                // becomes an empty string; if any step throws, the tooltip keeps what the base
                // wrote.
                DateTime time = SelectionContextSymbolDictionary.DisableDatabase(Convert.ToInt64(AutoToolTip.Content.ToString().Replace(MemoryConverter.PublishGroup(13523), ""))).ToLocalTime();
                AutoToolTip.Content = SelectionContextSymbolDictionary.CloseComponent(time) ?? "";
            }
            catch (Exception ex)
            {
            }
        }
    }
}
