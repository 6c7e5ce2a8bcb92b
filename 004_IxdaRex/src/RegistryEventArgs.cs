/*
 * Implements the license dialogs of the WPF app. RegistryEventArgs is a base window that records
 * every open instance in a static list, routes button strings through PublishGroup, and finishes
 * with an AspectResolver stored in Result, which may be followed by a process relaunch. When it is
 * opened through IncreasePlugin, the caller gets Result back after the modal dialog closes.
 * Otherwise license changes are applied in place, and the app then restarts itself with the same
 * arguments and shuts down. ActivitySettings adds username and key entry with popup error
 * messages. DeploymentDictionary adds a rapid-click gesture that shows the license details.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Diagnostics;
using System.ComponentModel;
using System.Linq;
using CoreLib;
using Process = System.Diagnostics.Process;
using IxdaRex.WPF;
using Seldevel.Controller;
using Seldevel.Licensing;

namespace IxdaRex
{
    public class RegistryEventArgs : AspectQueue
    {
        /// <summary>
        /// Holds every constructed instance until its Closed event fires. ResolveBitmap relies on
        /// that removal to drain the list.
        /// </summary>
        private static readonly System.Collections.Generic.List<RegistryEventArgs> openWindows = new System.Collections.Generic.List<RegistryEventArgs>();

        /// <summary>
        /// Null until the window finishes with an outcome. LicenseWindow_Closing reads it to decide
        /// whether to prompt, cancel or fill in a default.
        /// </summary>
        private AspectResolver result;
        /// <summary>
        /// Set only by IncreasePlugin. When true, outcomes are handed back to the caller through
        /// Result instead of being applied to the license directly.
        /// </summary>
        public bool nextAddress;
        private bool forLEG;

        public AspectResolver Result { get => result; set => result = value; }
        public ILicense CloseComponent => mn.LicenseService.GetCurrent();
        public ILicenseService ClearMenuItem => mn.LicenseService;
        public bool ForLEG { get => forLEG; set => forLEG = value; }

        /// <summary>
        /// Stays true unless IncreasePlugin or ResolveBitmap changes it. While it is false and
        /// ForLEG is false, closing without a Result needs a ClearIcon confirmation.
        /// </summary>
        public bool ls = true;

        public RegistryEventArgs(ServerConnection ob, string btn) : base(ob, btn)
        {
            // Every instance is owned by the main window singleton, so that window must already
            // exist when this constructor runs.
            Owner = IxdaRex.WPF.MainWindow.Instance;

            Closed += LicenseWindow_Closed;
            Closing += LicenseWindow_Closing;

            // Registration happens at construction, not when the window is shown, so a window that
            // is built but never shown still sits in the list until it closes.
            openWindows.Add(this);
        }

        /// <summary>
        /// Overridable hook that by default just runs the action. PublishGroup routes its two
        /// sub-dialog openings through it.
        /// </summary>
        protected virtual void NavigateControl(System.Action action)
        {
            action();
        }

        /// <summary>
        /// Stores the outcome and closes the window. A Cancel outcome, or an OK outcome while
        /// ForLEG is set, also starts FormatImage. That call is not awaited, so Close runs before
        /// the validation finishes. Because Result is already set, the Closing handler skips its
        /// confirmation prompt.
        /// </summary>
        protected virtual void AllocateFile(AspectResolver result)
        {
            Result = result;
            if (Equals(ClientSetsQuery.Cancel, Result.ActionTaken) ||
                (Equals(ClientSetsQuery.OK, Result.ActionTaken) && ForLEG))
            {
                FormatImage();
            }

            Close();
        }

        /// <summary>
        /// Walks the visual tree depth first and disables each Button at any depth below parent.
        /// Nothing here enables them again.
        /// </summary>
        protected void SearchBookmark(Visual parent)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = (Visual)VisualTreeHelper.GetChild(parent, i);

                if (child is Button childButton)
                {
                    childButton.IsEnabled = false;
                }

                SearchBookmark(child);
            }
        }

        /// <summary>
        /// Compares btn against looked-up strings and acts on the first one that matches. Three of
        /// the branches only pick a target mode in extraMode, and the shared block after the chain
        /// handles that mode.
        /// </summary>
        protected override void PublishGroup(string btn)
        {
            Nullable<LicenseStatusMode> extraMode = null;

            if (btn == MemoryConverter.PublishGroup(15260))
            {
                if (nextAddress)
                {
                    AllocateFile(new AspectResolver { ActionTaken = ClientSetsQuery.OK });
                }
            }
            else if (btn == MemoryConverter.PublishGroup(15293))
            {
                Close();
            }
            else if (btn == MemoryConverter.PublishGroup(15066))
            {
                // The buttons are disabled before the asynchronous SaveServer starts, so they
                // cannot be pressed again while it waits on the license service.
                SearchBookmark(this);
                SaveServer();
            }
            else if (btn == MemoryConverter.PublishGroup(15304))
            {
                extraMode = LicenseStatusMode.Unlicensed;
            }
            else if (btn == MemoryConverter.PublishGroup(15321))
            {
                extraMode = LicenseStatusMode.Eval;
            }
            else if (btn == MemoryConverter.PublishGroup(15346) || btn == MemoryConverter.PublishGroup(15361))
            {
                extraMode = LicenseStatusMode.Expired;
            }
            else if (btn == MemoryConverter.PublishGroup(15394))
            {
                var cw = new DriveLayout();
                cw.ShowDialog();
            }
            else if (btn == MemoryConverter.PublishGroup(15427))
            {
                NavigateControl(() => OpenUserInterface());
            }
            else if (btn == MemoryConverter.PublishGroup(15462))
            {
                NavigateControl(() => RegisterUser());
            }

            if (extraMode.HasValue)
            {
                // Asking for the mode that is already in effect only shows a message and returns,
                // so no confirmation and no restart happen.
                if (extraMode.Value == CloseComponent.EffectiveMode)
                {
                    MessageBox.Show(MemoryConverter.PublishGroup(15497), ServerInvoker.AppName, MessageBoxButton.OK);
                    return;
                }

                if (DeleteVector(extraMode.Value))
                {
                    if (nextAddress)
                    {
                        var result = new AspectResolver { ActionTaken = ClientSetsQuery.Save, EffectiveMode = extraMode.Value };
                        AllocateFile(result);
                    }
                    else
                    {
                        IxdaRex.WPF.MainWindow.Instance.OrderTemplate();

                        Close();
                        // Close runs before ChangeEffectiveMode, so the window is already closed
                        // when the new mode is stored.
                        ClearMenuItem.ChangeEffectiveMode(extraMode.Value);
                    }

                    //Reload app, faster and easier.
                    Process.Start(Environment.ProcessPath, Environment.GetCommandLineArgs().Skip(1));
                    Application.Current.Shutdown();
                }
            }
        }

        /// <summary>
        /// If the window closes with no Result while ls and ForLEG are both false, ClearIcon asks
        /// the user. OK records an OK outcome, and Cancel aborts the close. After that, a dialog
        /// opened through IncreasePlugin that still has no Result gets Cancel, so its caller never
        /// sees null from this handler.
        /// </summary>
        protected virtual void LicenseWindow_Closing(object sender, CancelEventArgs e)
        {
            if (Result == null)
            {
                if (!ls && !ForLEG)
                {
                    if (ClearIcon())
                    {
                        Result = new AspectResolver { ActionTaken = ClientSetsQuery.OK };
                    }
                    else
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }

            //Provide default result value.
            if (nextAddress)
            {
                if (Result == null)
                {
                    Result = new AspectResolver { ActionTaken = ClientSetsQuery.Cancel };
                }
            }
        }

        private void LicenseWindow_Closed(object sender, EventArgs e)
        {
            openWindows.Remove(this);
        }

        /// <summary>
        /// Opens the window modally and blocks until it closes. It then returns whatever Result was
        /// set by a button, by the Closing handler's default, or by ResolveBitmap. With the default
        /// argument, ls is false, so closing without an outcome prompts through ClearIcon.
        /// </summary>
        public AspectResolver IncreasePlugin(bool preventLicenseUpdating = false)
        {
            nextAddress = true;
            ls = preventLicenseUpdating;

            ShowDialog();

            return Result;
        }

        /// <summary>
        /// Closes every open license window with a LicenseCleared outcome. Result is set before
        /// Close, so the Closing handler does not prompt. Each loop pass removes index 0 only
        /// through the Closed handler, and that removal is what ends the loop.
        /// </summary>
        public static void ResolveBitmap(bool UpdateLicense = true)
        {
            while(openWindows.Count > 0)
            {
                openWindows[0].ls = !UpdateLicense;
                openWindows[0].Result = new AspectResolver { ActionTaken = ClientSetsQuery.LicenseCleared };
                openWindows[0].Close();
            }
        }

        public static bool ClearIcon()
        {
            var result = MessageBox.Show(MemoryConverter.PublishGroup(15554), ServerInvoker.AppName, MessageBoxButton.OKCancel);
            return result == MessageBoxResult.OK;
        }

        /// <summary>
        /// Shows an OK/Cancel warning before a mode change and returns true only for OK. The
        /// warning text is swapped when the mode's enum name equals one particular looked-up
        /// string.
        /// </summary>
        public static bool DeleteVector(LicenseStatusMode notEffectiveLicenseMode)
        {
            var extraWarning = MemoryConverter.PublishGroup(15637);
            if (notEffectiveLicenseMode.ToString().Equals(MemoryConverter.PublishGroup(15827)))
            {
                extraWarning = MemoryConverter.PublishGroup(15836);
            }

            var result = MessageBox.Show(extraWarning, ServerInvoker.AppName, MessageBoxButton.OKCancel);
            return result == MessageBoxResult.OK;
        }

        /// <summary>
        /// Validates the current key and username again through the license service, then closes
        /// with an isPortalLicense outcome that carries the new license.
        /// </summary>
        protected async void SaveServer()
        {
            var newLicense = await ClearMenuItem.ValidateLicenseKey(CloseComponent.LicenseKeyCode, CloseComponent.Username, null, ControlOptions.colorInstance);
            AllocateFile(new AspectResolver { ActionTaken = ClientSetsQuery.isPortalLicense, NewLicense = newLicense });
        }

        protected async void SaveTextFile()
        {
            var newLicense = await ClearMenuItem.ValidateLicenseKey(CloseComponent.LicenseKeyCode, CloseComponent.Username, null, CloseComponent.OveruseOverrideKey);
            AllocateFile(new AspectResolver { ActionTaken = ClientSetsQuery.isPortalLicense, NewLicense = newLicense });
        }

        /// <summary>
        /// The result is discarded, and ConfigureAwait(false) lets any code after the await run off
        /// the UI thread.
        /// </summary>
        protected async void FormatImage()
        {
            await ClearMenuItem.ValidateLicenseKey(CloseComponent.LicenseKeyCode, CloseComponent.Username, null, MemoryConverter.PublishGroup(15293)).ConfigureAwait(false);
        }

        private void OpenUserInterface()
        {
            new PcitureEventArgs(mn) { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// In caller-result mode, the child dialog is opened with preventLicenseUpdating set, so
        /// closing it without an outcome does not prompt. Any non-null result it returns is passed
        /// through AllocateFile and also closes this window.
        /// </summary>
        private void RegisterUser()
        {
            if (nextAddress)
            {
                var result = new ActivitySettings(mn) { Owner = this }.IncreasePlugin(true);
                if (result != null)
                {
                    AllocateFile(result);
                }
            }
            else
            {
                new ActivitySettings(mn) { Owner = this }.ShowDialog();
            }
        }
    }

    public class ActivitySettings : RegistryEventArgs
    {
        private TextBox LicenseKeyCode;

        private TextBox UsernameTb;

        private System.Windows.Controls.Primitives.Popup autoCompletePopup;

        public ActivitySettings(ServerConnection ob) : base(ob, MemoryConverter.PublishGroup(16255))
        {
            // ml's inputs are looked up by tag ID. Each lookup must find an input, or the TextBox
            // access fails in the constructor.
            UsernameTb = ml.Inputs.GetInputByTagID(MemoryConverter.PublishGroup(8607)).TextBox;

            LicenseKeyCode = ml.Inputs.GetInputByTagID(MemoryConverter.PublishGroup(16255)).TextBox;

            UsernameTb.KeyDown += TbUsername_KeyDown;
            // Usernames longer than 39 characters are cut down. A 45-character name shows only its
            // first 39 characters.
            UsernameTb.Text = ob.License.Username.Length > 39 ? ob.License.Username.Substring(0, 39) : ob.License.Username;
            LicenseKeyCode.Text = ob.License.LicenseKeyCode;
            LicenseKeyCode.KeyDown += TbUsername_KeyDown;

            UsernameTb.Focus();
        }

        /// <summary>
        /// Both text boxes share this handler. Return submits the form, and Escape sends the same
        /// lookup string that the base PublishGroup treats as its plain close branch.
        /// </summary>
        private void TbUsername_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                RealCloseProcess();
            }
            else if (e.Key == System.Windows.Input.Key.Escape)
            {
                PublishGroup(MemoryConverter.PublishGroup(15293));
            }
        }

        protected override void PublishGroup(string btn)
        {
            // This button string is matched case-insensitively and only submits the form. Every
            // other string falls through to the base dispatch.
            if (string.Equals(btn, MemoryConverter.PublishGroup(16242), StringComparison.OrdinalIgnoreCase))
            {
                RealCloseProcess();
                return;
            }

            base.PublishGroup(btn);
        }

        /// <summary>
        /// Shows an error message in a popup under the given text box. Any existing popup is closed
        /// first. The box is enabled and focused before the popup is queued on the dispatcher. The
        /// popup then closes on a click on the message or on any key pressed in the box.
        /// </summary>
        public void EnableVector(TextBox txt, string registrationProcess, string documentCode)
        {
            GenerateServer();

            var documentFile = new ViewToken(registrationProcess, documentCode, null, false);

            txt.IsEnabled = true;
            txt.Focus();
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                autoCompletePopup = new System.Windows.Controls.Primitives.Popup
                {
                    AllowsTransparency = true,

                    StaysOpen = false,
                    IsOpen = true,
                    PlacementTarget = txt,
                    Child = documentFile
                };
            }), System.Windows.Threading.DispatcherPriority.Normal);

            documentFile.MouseDown += (sender, e) => GenerateServer();

            txt.KeyDown += (sender, e) => GenerateServer();
        }

        /// <summary>
        /// Closes and drops the current popup. If no popup is open, it does nothing.
        /// </summary>
        public void GenerateServer()
        {
            if (autoCompletePopup != null)
            {
                autoCompletePopup.IsOpen = false;
                autoCompletePopup = null;
            }
        }

        /// <summary>
        /// Submits the form. Blank username, blank key and a failed CanApplyLicenseKey check each
        /// show an inline error and return before any call to the service. The finally block
        /// re-enables both boxes on every path, including those early returns and caught
        /// exceptions.
        /// </summary>
        private async void RealCloseProcess()
        {
            UsernameTb.IsEnabled = false;
            LicenseKeyCode.IsEnabled = false;

            try
            {
                string username = UsernameTb.Text;
                if (string.IsNullOrWhiteSpace(username))
                {
                    EnableVector(UsernameTb, MemoryConverter.PublishGroup(48110), "");
                    return;
                }

                string licenseKeyCode = LicenseKeyCode.Text;
                if (string.IsNullOrWhiteSpace(licenseKeyCode))
                {
                    EnableVector(LicenseKeyCode, MemoryConverter.PublishGroup(48167), "");
                    return;
                }

                if (!ClearMenuItem.CanApplyLicenseKey(licenseKeyCode, out DockingPaneCollection cd, out string remoteInterface))
                {
                    if (string.IsNullOrEmpty(remoteInterface))
                    {
                        // CanApplyLicenseKey can fail without giving a message, so a fixed
                        // looked-up message is used in that case.
                        remoteInterface = MemoryConverter.PublishGroup(48222);
                    }

                    EnableVector(LicenseKeyCode, remoteInterface, MemoryConverter.PublishGroup(48263));
                    return;
                }
                //activate the license on this machine.
                var cts = new System.Threading.CancellationTokenSource();
                var newLicenseResult = await ClearMenuItem.ValidateLicenseKey(licenseKeyCode, username, null, ControlOptions.colorInstance);

                // The error is shown and the process stops only when the parsed key is valid.
                // Otherwise processing continues with this result.
                if (newLicenseResult.ExceptionBundle != null && cd.IsValid)
                {
                    MessageBox.Show(newLicenseResult.ExceptionBundle.ShortDisplayMessage, ServerInvoker.AppName, MessageBoxButton.OK);
                    return;
                }

                bool shouldApplyNewLicense = true;
                var targetTestingLicenseMode = newLicenseResult.AttemptedMode;

                //Obviously we are tinkering with stuff if their License key has a different License Mode than what is currently applied.
                //Therefore we should ask them to confirm because it may inconvenience them with a necessary reboot.
                if (CloseComponent.EffectiveMode != newLicenseResult.AttemptedMode)
                {
                    if (DeleteVector(newLicenseResult.AttemptedMode))
                    {
                        targetTestingLicenseMode = newLicenseResult.AttemptedMode;
                    }
                    else
                    {
                        shouldApplyNewLicense = false;
                    }
                }

                //Initial dialog.
                if (shouldApplyNewLicense)
                {
                    if (nextAddress)
                    {
                        // In caller-result mode the new license is only handed back through
                        // Result. The direct branch below applies it itself.
                        var result = new AspectResolver { ActionTaken = ClientSetsQuery.isPortalLicense, NewLicense = newLicenseResult, EffectiveMode = targetTestingLicenseMode };
                        AllocateFile(result);
                    }
                    else
                    {
                        // Both branches fall through to the restart below, so every applied
                        // license ends with a relaunch.
                        IxdaRex.WPF.MainWindow.Instance.OrderTemplate();
                        newLicenseResult.Apply(targetTestingLicenseMode);
                        Close();
                    }

                    //Reload app, faster and easier.
                    System.Diagnostics.Process runPath = Process.Start(Environment.ProcessPath, Environment.GetCommandLineArgs().Skip(1));
                    Application.Current.Shutdown();
                }
            }
            catch (Exception exc)
            {
                MainWindow.ExceptionHandler.FindAssistant(exc);
            }
            finally
            {
                UsernameTb.IsEnabled = true;
                LicenseKeyCode.IsEnabled = true;
            }
        }
    }

    public class DeploymentDictionary : RegistryEventArgs
    {
        /// <summary>
        /// Holds at most the four most recent click times. Older entries are dropped as soon as a
        /// fifth click is added.
        /// </summary>
        private System.Collections.Generic.List<System.DateTime> clicks = new System.Collections.Generic.List<System.DateTime>();

        public DeploymentDictionary(ServerConnection ob) : base(ob, MemoryConverter.PublishGroup(16293)) { }

        /// <summary>
        /// Shows the details of the licence in use.
        /// </summary>
        private void FindAction()
        {
            MessageBox.Show(MainWindow.Instance.License.GetLicenseDetails(), ServerInvoker.AppName, MessageBoxButton.OK);
        }

        protected override void PublishGroup(string btn)
        {
            // The gesture needs four clicks, which give three gaps. Each gap is checked against
            // two seconds and against half a second, and counting stops at the first gap either
            // check flags. Details are shown only when all three gaps pass both checks, so
            // revealed reaches 3.
            if (btn == MemoryConverter.PublishGroup(16270))
            {
                clicks.Add(DateTime.Now);

                while (clicks.Count() > 4)
                {
                    clicks.RemoveAt(0);
                }

                if (clicks.Count() == 4)
                {
                    DateTime previous = DateTime.MinValue;
                    int revealed = 0;
                    foreach (DateTime dt in clicks)
                    {
                        if (previous != DateTime.MinValue)
                        {
                            var tSpan = dt - previous;
                            if (DockingPaneContext.PublishGroup(tSpan, TimeSpan.FromSeconds(2)))
                            {
                                break;
                            }

                            if (DomainSerializerSymbolDictionary.PublishGroup(tSpan, TimeSpan.FromSeconds(0.5)))
                            {
                                break;
                            }

                            ++revealed;
                        }

                        previous = dt;
                    }

                    if (revealed == 3)
                    {
                        FindAction();
                    }
                }
            }

            // The base dispatch still runs after the gesture check, so this button also gets its
            // normal handling.
            base.PublishGroup(btn);
        }
    }
}
