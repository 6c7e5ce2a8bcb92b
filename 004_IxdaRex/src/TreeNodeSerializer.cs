/*
 * Attached property that makes a left click open an element's context menu below it. Setting
 * IsLeftClickEnabled to true hooks OpenContextMenu to Click on buttons, or to MouseLeftButtonUp on
 * other elements. Setting it back to false unhooks the same handler from the same event.
 */
using Utils;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;

namespace IxdaRex
{
    public static class TreeNodeSerializer
    {
        /// <summary>
        /// Registered under a name from MemoryConverter.PublishGroup with default false; the
        /// callback runs only when the value actually changes, so setting true twice never adds a
        /// second handler.
        /// </summary>
        public static readonly DependencyProperty IsLeftClickEnabledProperty = DependencyProperty.RegisterAttached(MemoryConverter.PublishGroup(13649), typeof(bool), typeof(TreeNodeSerializer), new UIPropertyMetadata(false, IxdaRex.TreeNodeSerializer.OnIsLeftClickEnabledChanged));
        
        public static bool GetIsLeftClickEnabled (DependencyObject obj)
        {
            return (bool)obj.GetValue(IsLeftClickEnabledProperty);
        }

        public static void SetIsLeftClickEnabled (DependencyObject obj, bool value)
        {
            obj.SetValue(IsLeftClickEnabledProperty, value);
        }

        private static void OnIsLeftClickEnabledChanged (object sender, DependencyPropertyChangedEventArgs e)
        {
            var control = sender as UIElement;
            // Senders that are not UIElements are ignored.
            if (control != null)
            {
                // Buttons use Click because ButtonBase handles the mouse-up itself, while other UI
                // elements use MouseLeftButtonUp.
                if ((e.NewValue as bool?) == true)
                {
                    if (control as ButtonBase != null)
                        (control as ButtonBase).Click += IxdaRex.TreeNodeSerializer.OpenContextMenu;
                    else control.MouseLeftButtonUp += IxdaRex.TreeNodeSerializer.OpenContextMenu;
                }
                else
                {
                    if (control as ButtonBase != null)
                        (control as ButtonBase).Click -= IxdaRex.TreeNodeSerializer.OpenContextMenu;
                    else control.MouseLeftButtonUp -= IxdaRex.TreeNodeSerializer.OpenContextMenu;
                }
            }
        }

        private static void OpenContextMenu (object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement cmi)
            {
                if (cmi.ContextMenu != null)
                {
                    // Setting PlacementTarget anchors the menu to the clicked element so that
                    // Bottom places it just below; an element without a context menu is left
                    // alone.
                    cmi.ContextMenu.PlacementTarget = cmi;
                    cmi.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                    cmi.ContextMenu.IsOpen = true;
                }
            }
        }
    }
}
