/*
 * Hosts a LiteHtml page inside a WPF ScrollViewer and lays real WPF controls over the page's form
 * elements. The constructor builds the render container and a VectorFactory, wires the factory's
 * control and anchor events, and only then creates the LiteHtmlPanel that the rest of the class
 * depends on. Each form element the factory reports through NavigateControl is matched by type to
 * a WPF control. BindControl ties each pair together for position, size, focus, enabled state,
 * tooltip and removal, and each Create method adds two-way syncing of the element's value.
 * PublishGroup hands scripts to the factory and, when a debug setting is on, sends them and their
 * failures to one debug window that every instance shares.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using CoreLib;
using Process = System.Diagnostics.Process;
using System.Diagnostics;
using System.Windows.Media;
using System.Threading;
using Seldevel.ScriptedDOMPage;
using System.Windows;
using LiteHtmlSharp;
using LiteHtmlSharp.Wpf;
using ActiproSoftware.Windows.Themes;

namespace IxdaRex 
{

    /// <summary>
    /// Owns one panel, one factory and a map from element ident to overlay control, while the debug
    /// window is static and outlives any one instance.
    /// </summary>
    public class DirectoryResolver : FormManager
    {
        /// <summary>
        /// Becomes the factory's script source in PublishGroup, but only while the factory has none
        /// of its own.
        /// </summary>
        public BuilderService devconsole;

        LiteHtmlPanel htmlPanel;
        VectorFactory factory;
        ScrollViewer host;
        string baseAddress;
        IResourceLoader resourceLoader;
        WpfContainer container;
        /// <summary>
        /// Keyed by LiteHtmlTagIdent. BindControl adds entries and the RemovedFromDom handler takes
        /// them out again. Dictionary.Add throws if the same ident is bound twice.
        /// </summary>
        private Dictionary<int, FrameworkElement> controls = new Dictionary<int, FrameworkElement>();
        /// <summary>
        /// Static, so it is created once and reused by every instance.
        /// </summary>
        static DialogStack debugWindow;

        public DirectoryResolver(ScrollViewer scrollViewer, string address, IResourceLoader root)
        {
            host = scrollViewer;
            baseAddress = address;
            resourceLoader = root;
            container = new WpfContainer(address, root);
            container.FontAbsolutePathDelegate = IxdaRex.WPF.IxdaRexFonts.GetFontFromFontName;

            // InvokeOnUiThread lets the factory marshal work to the panel's dispatcher, so it
            // works only after CreatePanel, at the end of the constructor, has set htmlPanel.
            factory = new VectorFactory(container, InvokeOnUiThread, new Type[] { typeof(MenuItem) });

            // With a resource loader, script sources come from it; otherwise
            // GroupDesignerSymbolDictionary.colorInstance supplies them.
            if (root != null)
                factory.GetScriptSource = root.GetResourceString;
            else
                factory.GetScriptSource = GroupDesignerSymbolDictionary.colorInstance;

            factory.NavigateControl += OnNavigateControl;
            factory.LiteHtmlContainer.AnchorClicked += OnAnchorClicked;
            // Runs last, so the panel is built over the container that was already configured
            // above.
            CreatePanel();
        }

        public VectorFactory EnableReference          { get { return factory     ; } }
        public IconHelper JSEngine                    { get { return factory.JSEngine; } set { factory.JSEngine = value; } }
        public Container LiteHtmlContainer            { get { return factory.LiteHtmlContainer; } }
        /// <summary>
        /// Reads and writes the panel container's default font name.
        /// </summary>
        public string OrderFunction                          { get { return htmlPanel.Container.DefaultFontName; } set { htmlPanel.Container.DefaultFontName = value; } }
        /// <summary>
        /// Reads and writes the panel container's default font size.
        /// </summary>
        public int AttachMemory                               { get { return htmlPanel.Container.DefaultFontSize; } set { htmlPanel.Container.DefaultFontSize = value; } }

        /// <summary>
        /// Disposes any earlier panel before building a new one over the same host and container.
        /// It then subscribes to layout notifications on the new document.
        /// </summary>
        private void CreatePanel()
        {
            if (htmlPanel != null)
                htmlPanel.Dispose();
            htmlPanel = new LiteHtmlPanel(host, container, false);
            ((Container)htmlPanel.Container).Document.ViewElementsNeedLayout += OnViewElementsNeedLayout;
        }

        /// <summary>
        /// Each time the document's view elements need layout, the factory's ClearMenuItem is
        /// called.
        /// </summary>
        void OnViewElementsNeedLayout()
        {
            factory.ClearMenuItem();
        }

        void OnAnchorClicked(string url)
        {
            // The URL is lower-cased before the prefix test, so the check ignores case. Matching
            // links are opened through the shell, and all others are ignored here.
            if (url.ToLower().StartsWith(MemoryConverter.PublishGroup(14049)))
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
        }

        /// <summary>
        /// Runs the action synchronously: directly when already on the panel's dispatcher thread,
        /// otherwise through Dispatcher.Invoke, which blocks the caller until the action has
        /// finished.
        /// </summary>
        private void InvokeOnUiThread(System.Action action)
        {
            if (htmlPanel.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                htmlPanel.Dispatcher.Invoke(action);
            }
        }


        public void PublishGroup(string script)
        {
            if (devconsole != null)
            {
                // Assigned only while no source is set, so a source set in the constructor takes
                // precedence over devconsole.
                if (factory.GetScriptSource == null)
                    factory.GetScriptSource = devconsole;
            }

            try
            {
                if (StubTree.BackdoorEnabled)
                {
                    // The debug path runs only when StubTree.BackdoorEnabled is set and the named
                    // setting also reads true.
                    if (StubTree.PublishGroup.Value<bool>(MemoryConverter.PublishGroup(14058)))
                    {
                        // Created only on the first debug run. Later runs just refresh its engine
                        // and the script handler.
                        if (debugWindow == null)
                        {
                            debugWindow = DialogStack.ClearMenuItem(FormFactory.colorInstance);
                            var mainWindow = IxdaRex.WPF.MainWindow.Instance;
                            if (mainWindow != null)
                            {
                                // The Closed handler is attached on the main window's own thread,
                                // so the call is marshalled there when this code runs on another
                                // thread. Closing the main window then shuts down the debug
                                // window's dispatcher.
                                if (mainWindow.Dispatcher.Thread.ManagedThreadId != Thread.CurrentThread.ManagedThreadId)
                                    mainWindow.Dispatcher.Invoke(new System.Action(() =>
                                    {
                                        mainWindow.Closed += (sender, e) => debugWindow.Dispatcher.InvokeShutdown();
                                    }));
                                else
                                    mainWindow.Closed += (sender, e) => debugWindow.Dispatcher.InvokeShutdown();
                            }
                        }
                        debugWindow.JSEngine = JSEngine.JintEngine;
                        // Removing before adding keeps exactly one DebugScript subscription, even
                        // when PublishGroup is called many times.
                        factory.FindXmlFile -= DebugScript;
                        factory.FindXmlFile += DebugScript;
                    }
                }
                // Runs whether or not the debug path was set up.
                factory.PublishGroup(script);
            }
            catch (Exception ex)
            {
                // The failure is shown in the debug window at line JSEngine.LastNode, with
                // start and end on the same line. The exception is then rethrown, so callers still
                // see it.
                if (debugWindow != null)
                {
                    var info = new Jint.Runtime.Debugger.DebugInformation()
                                        {CurrentStatement = new Jint.Parser.Ast.Statement()
                                        {Location = new Jint.Parser.Location()}};
                    info.CurrentStatement.Location.Start.Line = JSEngine.LastNode;
                    info.CurrentStatement.Location.End.Line = JSEngine.LastNode; 
                    // Both calls go through the debug window's own dispatcher rather than the
                    // current thread.
                    debugWindow.Dispatcher.Invoke(new System.Action(() =>
                    {
                        debugWindow.CloseComponent(info);
                        debugWindow.ResolveBitmap(ex.Message);
                    }));
                }
                throw;
            }
        }

        /// <summary>
        /// Factory callback that does nothing until a debug window exists. After that, it passes
        /// the engine, a fixed label and the script to that window.
        /// </summary>
        void DebugScript(string script)
        {
            if (debugWindow != null)
            {
                debugWindow.DisableDatabase(JSEngine.JintEngine, MemoryConverter.PublishGroup(14099), script);
            }
        }

        /// <summary>
        /// The order of the tests matters: CreateRadioButton casts radio elements to
        /// CheckableControlHtmlElement, so testing for radio before checkable keeps radios from
        /// becoming check boxes. Elements of any other type get no overlay.
        /// </summary>
        private void OnNavigateControl(ControlHtmlElement obj)
        {
            var textbox = obj as TextBoxControlHtmlElement;
            if (textbox != null)
            {
                CreateTextBox(textbox);
                return;
            }

            var rad = obj as RadioControlHtmlElement;
            if (rad != null)
            {
                CreateRadioButton(rad);
                return;
            }

            var check = obj as CheckableControlHtmlElement;
            if (check != null)
            {
                CreateCheckBox(check);
                return;
            }

            var button = obj as ButtonControlHtmlElement;
            if (button != null)
            {
                CreateButton(button);
                return;
            }

            var sel = obj as SelectControlHtmlElement;
            if (sel != null)
            {
                CreateComboBox(sel);
                return;
            }

            var kProp = obj as RangeControlHtmlElement;
            if (kProp != null)
            {
                CreateSlider(kProp);
                return;
            }


        }

        /// <summary>
        /// Places a screen control over a Lite HTML form element and keeps both in sync.
        /// </summary>
        /// <param name="element">The screen FrameworkElement</param>
        /// <param name="liteElement">Lite HTML element to parent</param>
        void BindControl(FrameworkElement element, ControlHtmlElement liteElement)
        {
            // Tag links the WPF control back to its element.
            element.Tag = liteElement;

            liteElement.RenderedPositionChanged += (e, position) =>
            {
                element.RenderTransform = new TranslateTransform(position.X, position.Y);
            };
            liteElement.SizeChanged += (e, size) =>
            {
                // A width of zero or less keeps the previous width, while the height is always
                // taken, zero included.
                element.Width = size.Width > 0 ? size.Width : element.Width;
                element.Height = size.Height;
            };
            // Guards the focus round trip: focusing the control focuses the element, whose
            // GainedFocus handler would otherwise focus the control again.
            bool isUpdating = false;
            liteElement.GainedFocus += lliteElement =>
            {
                if(!isUpdating)
                    element.Focus();
            }; 

            liteElement.IsDisabledStateChanged += lliteElement => 
            {
                element.IsEnabled = !lliteElement.IsDisabled;
            };
            liteElement.RemovedFromDom += lliteElement =>
            {
                // Undoes the AddChildControl call and the dictionary entry made further down.
                htmlPanel.RemoveChildControl(element);
                controls.Remove(liteElement.LiteHtmlTagIdent);
            };

            element.GotFocus += (a,b) => 
            {
                isUpdating = true;
                try
                {
                    liteElement.Focus();
                }
                finally
                {
                    isUpdating = false;
                }
            };


            element.LostFocus += (a, b) => 
            {
                liteElement.Blur();
            };

            // The initial state is copied after the handlers are attached, so later changes to the
            // element are followed as well.
            element.Width = liteElement.Size.Width;
            element.Height = liteElement.Size.Height;
            element.IsEnabled = !liteElement.IsDisabled;
            element.ToolTip = !string.IsNullOrEmpty(liteElement.HtmlElement.Title) ? liteElement.HtmlElement.Title : "";
            // Throws if this ident is already bound.
            controls.Add(liteElement.LiteHtmlTagIdent, element);
            htmlPanel.AddChildControl(element);

            liteElement.AttributeChanged += (arg1, arg2, arg3) =>
            {
                // Refreshes the tooltip only when the changed attribute name matches. An empty or
                // missing title clears the tooltip.
                if (arg3 == MemoryConverter.PublishGroup(22461))
                    element.ToolTip = string.IsNullOrEmpty(arg2.Title) ? "" : arg2.Title;
            };
        }

        void CreateTextBox(TextBoxControlHtmlElement area)
        {
            // Password inputs get a PasswordBox. Every other input type, text areas included, gets
            // a PlaceholderTextBox.
            if (area.InputType == MemoryConverter.PublishGroup(14150))
            {
                var control = new PasswordBox();
                BindControl(control, area);

                area.TextChanged += (sender, text) =>
                {
                    // Comparing first avoids resetting the box when the element echoes back the
                    // password that was just typed.
                    if (control.Password != text)
                        control.Password = text;
                };

                control.PasswordChanged += (sender, e) =>
                {
                    area.Text = control.Password;
                };
            }
            else
            {
                var control = new PlaceholderTextBox();
                BindControl(control, area);

                area.TextChanged += (sender, text) =>
                {
                    control.EditorValue = text;
                };

                area.PlaceHolderChanged += (sender, placeholder) =>
                {
                    control.Placeholder = placeholder;
                };

                control.EditorValueChanged += () =>
                {
                    area.Text = control.EditorValue;
                };

                // Set after the handlers, so this also raises EditorValueChanged and writes the
                // same text back to the element.
                control.EditorValue = area.Text;
                control.Placeholder = area.Placeholder;

                // Text areas become multi-line: Enter inserts a newline, lines wrap, and a
                // vertical scrollbar appears when needed.
                if (area.IsTextArea)
                {
                    control.AcceptsReturn = true;
                    control.TextWrapping = System.Windows.TextWrapping.Wrap;
                    control.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                }
            }

        }

        /// <summary>
        /// The element's Value is the button caption, and a WPF click calls the element's Click.
        /// </summary>
        private void CreateButton(ButtonControlHtmlElement button)
        {
            var control = new Button();
            BindControl(control, button);

            button.ValueChanged += (sender, value) =>
            {
                control.Content = value;
            };

            control.Click += (sender, e) =>
            {
                button.Click();
            };

            control.Content = button.Value;
        }

        void CreateComboBox(SelectControlHtmlElement select)
        {
            var control = new ComboBox();
            BindControl(control, select);

            // Rebuilds every item from the element's options, with the text as content, the value
            // in Tag and disabled options not selectable. It then restores the selected index and
            // whether the box is editable.
            Action setOptions = () =>
            {
                control.Items.Clear();
                foreach (var opt in select.GetOptions())
                {
                    control.Items.Add(new ComboBoxItem
                    {
                        Content = opt.Text,
                        IsEnabled = !opt.Disabled,
                        Tag = opt.Value,
                        IsSelected = opt.Selected
                    });
                }
                control.SelectedIndex = select.SelectedOptionIndex;
                control.IsEditable = select.IsEditable;
            };

            select.OptionsChanged += sel =>
            {
                setOptions();
            };

            select.SelectedIndexChanged += sel =>
            {
                control.SelectedIndex = select.SelectedOptionIndex;
            };

            // With no options yet, the list stays empty until OptionsChanged fires.
            if(select.OptionCount > 0)
                setOptions();

            control.SelectionChanged += (sender, e) =>
            {
                select.SelectedOptionIndex = control.SelectedIndex;
            };

            // ComboBox has no TextChanged event of its own, so the bubbling TextChanged of its
            // inner text box is caught here instead.
            control.AddHandler(System.Windows.Controls.Primitives.TextBoxBase.TextChangedEvent, new TextChangedEventHandler((sender, e) =>
            {
                select.Text = control.Text;
            }));

            select.TextChanged += (sel, text) =>
            {
                control.Text = text;
            };
            // These run after the SelectionChanged and text handlers are attached, so they also
            // push the current index and text back to the element.
            control.SelectedIndex = select.SelectedOptionIndex;
            control.IsEditable = select.IsEditable;
            control.Text = select.Text;
        }
        void CreateRadioButton(RadioControlHtmlElement radio)
        {
            // The overlay is a RadioButton kept in step with the element's checked state, group
            // and label attribute.
            var control = new RadioButton();
            BindControl(control, radio);

            ((CheckableControlHtmlElement)radio).IsCheckedStateChanged += ch =>
            {
                control.IsChecked = ch.IsChecked;
            };

            control.Checked += (sender, e) =>
            {
                ((CheckableControlHtmlElement)radio).IsChecked = control.IsChecked.Value;
            };

            control.Unchecked += (sender, e) =>
            {
                ((CheckableControlHtmlElement)radio).IsChecked = control.IsChecked.Value;
            };

            // Controls that share a GroupName are mutually exclusive in WPF. Checking one raises
            // Unchecked on the others, and each of those updates its own element.
            control.GroupName = radio.GroupName;
            control.IsChecked = ((CheckableControlHtmlElement)radio).IsChecked;
            // The label is read from an attribute of the HTML element and is read again whenever
            // that attribute changes.
            control.Content = radio.HtmlElement.GetAttribute(MemoryConverter.PublishGroup(14167));

            ((ControlHtmlElement)radio).AttributeChanged += (arg1, arg2, arg3) =>
            {
                if(arg3 == MemoryConverter.PublishGroup(48084))
                {
                    control.Content = arg2.GetAttribute(MemoryConverter.PublishGroup(14167));
                }
                // For this attribute name, the element that arg1 converts to gets the checked
                // state of the element that arg2 converts to.
                if(arg3 == MemoryConverter.PublishGroup(48095))
                {
                    var r = (CheckableControlHtmlElement)PluginLayoutSymbolDictionary.PublishGroup(arg1);
                    r.IsChecked = ActionServiceSymbolDictionary.PublishGroup(arg2).IsChecked;
                }
            };
        }

        void CreateCheckBox(CheckableControlHtmlElement checkable)
        {
            // The overlay is a CheckBox kept in step with the element's checked state and label
            // attribute.
            var control = new CheckBox();
            // A TextBlock serves as the content, so the label can later be changed by setting its
            // Text.
            var panel = new TextBlock();
            panel.Text = checkable.HtmlElement.GetAttribute(MemoryConverter.PublishGroup(14167));
            control.Content = panel;
            BindControl(control, checkable);

            checkable.IsCheckedStateChanged += ch =>
            {
                control.IsChecked = ch.IsChecked;
            };

            control.Checked += (sender, e) =>
            {
                checkable.IsChecked = control.IsChecked.Value;
            };

            control.Unchecked += (sender, e) =>
            {
                checkable.IsChecked = control.IsChecked.Value;
            };

            control.IsChecked = checkable.IsChecked;

            ((ControlHtmlElement)checkable).AttributeChanged += (arg1, arg2, arg3) =>
            {
                if (arg3 == MemoryConverter.PublishGroup(48084))
                {
                    panel.Text = arg2.GetAttribute(MemoryConverter.PublishGroup(14167));
                }
            };
        }

        void CreateSlider(RangeControlHtmlElement prop)
        {
            // Snapping with TickFrequency equal to the step keeps values on multiples of the step
            // counted from Minimum. For example, with Min 0 and Step 5, a drag to 7 lands on 5.
            var control = new Slider { IsSnapToTickEnabled = true };
            BindControl(control, prop);

            prop.ValueChanged += (sender, number) =>
            {
                control.Value = number;
            };

            prop.MinChanged += (sender, number) =>
            {
                control.Minimum = number;
            };

            prop.MaxChanged += (sender, number) =>
            {
                control.Maximum = number;
            };

            prop.StepChanged += (sender, number) =>
            {
                control.TickFrequency = number;
            };

            // The limits and step are set before Value, and the slider's ValueChanged handler is
            // attached only afterwards, so this setup does not write back to the element.
            control.Minimum = prop.Min;
            control.Maximum = prop.Max;
            control.TickFrequency = prop.Step;
            control.Value = prop.Value;

            control.ValueChanged += (sender, args) =>
            {
                // The slider holds a double, and the element takes a float.
                prop.Value = (float)control.Value;
            };
        }

        /// <summary>
        /// Passes straight through to the factory's FormManager.QuoteDrive.
        /// </summary>
        public void QuoteDrive()
        {
            ((FormManager)factory).QuoteDrive();
        }

        /// <summary>
        /// Text box that shows a placeholder while it is empty.
        /// </summary>
        private class PlaceholderTextBox : TextBox
        {
            string _placeholder;
            string _editValue;
            /// <summary>
            /// Normal text brush captured at construction, and restored whenever real text is
            /// shown.
            /// </summary>
            Brush _foreground;
            /// <summary>
            /// True while the box shows the placeholder instead of the real value. TextChanged
            /// ignores the text while it is set.
            /// </summary>
            bool _showPlaceholder;

            static PlaceholderTextBox()
            {
                // Uses the shared TextBox style key, so this subclass is styled like a plain
                // TextBox.
                DefaultStyleKeyProperty.OverrideMetadata(typeof(PlaceholderTextBox), new FrameworkPropertyMetadata(SharedResourceKeys.TextBoxBaseStyleKey));
            }

            public PlaceholderTextBox()
            {
                _foreground = Foreground;
                TextChanged += PlaceholderTextBox_TextChanged;
                GotFocus += PlaceholderTextBox_GotFocus;
                LostFocus += PlaceholderTextBox_LostFocus;
            }

            public string Placeholder
            {
                get { return _placeholder; }
                set
                {
                    // Changes Text only when the placeholder is currently on display.
                    if (_placeholder != value)
                    {
                        _placeholder = value;
                        if (_showPlaceholder)
                        {
                            Text = _placeholder;
                        }
                    }
                }
            }

            /// <summary>
            /// Raised without a null check, so a handler must be attached before EditorValue is
            /// first set, as CreateTextBox does.
            /// </summary>
            public event Action EditorValueChanged;

            public string EditorValue
            {
                get { return _editValue; }
                set
                {
                    // Empty values always pass, so the placeholder is drawn again. Equal non-empty
                    // values end the loop: setting Text raises TextChanged, which sets EditorValue
                    // to the same text and returns here doing nothing.
                    if (_editValue != value || string.IsNullOrEmpty(value))
                    {
                        _editValue = value;
                        if (!string.IsNullOrEmpty(EditorValue))
                        {
                            _showPlaceholder = false;
                            Text = EditorValue;
                            Foreground = _foreground;
                        }
                        else
                        {
                            // Deleting the last character sets an empty value and so shows the
                            // gray placeholder at once, even while the box has focus. The
                            // TextChanged that follows is ignored, because _showPlaceholder is now
                            // true.
                            _showPlaceholder = true;
                            Foreground = Brushes.Gray;
                            Text = _placeholder;
                        }

                        EditorValueChanged();
                    }
                }
            }

            void PlaceholderTextBox_TextChanged(object sender, TextChangedEventArgs e)
            {
                // Only real text is taken as the value, never the placeholder.
                if (!_showPlaceholder)
                {
                    EditorValue = Text;
                }
            }
            void PlaceholderTextBox_LostFocus(object sender, RoutedEventArgs e)
            {
                // Real text is left as it is. With no value, the placeholder is shown in gray.
                if (!string.IsNullOrEmpty(EditorValue))
                {
                    _showPlaceholder = false;
                    Foreground = _foreground;
                    return;
                }
                _showPlaceholder = true;
                Foreground = Brushes.Gray;
                Text = Placeholder;
            }
            void PlaceholderTextBox_GotFocus(object sender, RoutedEventArgs e)
            {
                // Swaps in the real value with the normal brush. With an empty value, Text turns
                // from the placeholder to empty, so TextChanged sets EditorValue to empty, and
                // that puts the placeholder back.
                _showPlaceholder = false;
                Foreground = _foreground;
                Text = EditorValue;
            }
        }
    }
}
