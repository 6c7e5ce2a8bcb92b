/*
 * A tab item whose header is a DockPanel holding caller-supplied content followed by a
 * LineInvoker. Clicking that LineInvoker raises OnClosing with a CancelEventArgs. Unless a handler
 * sets Cancel, the tab removes itself from its parent TabControl's Items.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace IxdaRex
{
    /// <summary>
    /// Simple close-able tab control item with button
    /// </summary>
    public class PaneSettings : TabItem
    {
        public PaneSettings(): base()
        {

        }

        /// <summary>
        /// close button clicked
        /// </summary>
        public event EventHandler<System.ComponentModel.CancelEventArgs> OnClosing;

        /// <summary>
        /// Each call replaces the whole header with a new panel and a new LineInvoker.
        /// </summary>
        public void HeaderContent(UIElement content)
        {
            DockPanel panel = new DockPanel();
            
            panel.Children.Add(content);

            LineInvoker button = new LineInvoker();
            button.Click += new EventHandler(button_Click);
            panel.Children.Add(button);
            
            this.Header = panel;
        }

        public void HeaderText(string text)
        {
            TextBlock textBlock = new TextBlock();
            textBlock.Text = text;
            HeaderContent(textBlock);
        }

        /// <summary>
        /// With no subscribers, the tab is removed at once; the parent must be a TabControl for the
        /// cast to succeed.
        /// </summary>
        void button_Click(object sender, EventArgs e)
        {
            if (OnClosing != null)
            {
                System.ComponentModel.CancelEventArgs c = new System.ComponentModel.CancelEventArgs();
                c.Cancel = false;
                OnClosing(this, c);
                // Any handler setting Cancel to true keeps the tab open.
                if (c.Cancel)
                {
                    return;
                }
            }
            ((TabControl)this.Parent).Items.Remove(this);
        }
    }
}
