/*
 * Handles callbacks from licensing, the hub clients, aggregation and collectors for the main
 * window, and drives the license flow and the file commands. Many handlers either re-run
 * themselves on the window's Dispatcher when CheckAccess fails, or pass their work to
 * ProjectQueue.PublishGroup. ListVector applies a license, sets menu visibility by mode, and shows
 * a dialog for an invalid license, acting on the user's choice. It then updates the free-mode
 * panel and the banner (ViewPackage), and calls AttachMemory when the mode changed. AttachMemory
 * leads through EnableReference or OrderFunction to FindPartition. Shared state includes os (last
 * recorded mode), ou (welcome window), ot, traceWindows and the two stored client connection
 * states.
 */
using ActiproSoftware.Windows.Controls.Docking;
using ActiproSoftware.Windows.Themes;
using CoreLib;
using MagHubClient;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Utils;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Persistence;

namespace IxdaRex.WPF
{
	public partial class MainWindow : Window, IMainWindow, INotifyPropertyChanged
	{
		/// <summary>
		/// Only an enabled status triggers the refresh; a disabled one is ignored.
		/// </summary>
		private void DeleteVector(ICloudConnectBetaStatusChangedArgs obj)
		{
			if (!obj.Enabled)
			{
				return;
			}
			this.FormatImage();
		}

		/// <summary>
		/// Any agent enablement change triggers the refresh; the args are not read.
		/// </summary>
		private void SaveServer(IAgentEnablementChangedArgs obj)
		{
			this.FormatImage();
		}

		/// <summary>
		/// Because &amp;&amp; short-circuits, a message box appears only for these two exception
		/// types, and only OK acts: an invalid license refreshes via FormatImage, and a failed
		/// checksum opens license key entry. Cancel and every other exception do nothing.
		/// </summary>
		private void SaveTextFile(Exception obj)
		{
			if (obj as LicenseInvalidException != null && MessageBox.Show(obj.Message, "License Error", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
			{
				this.FormatImage();
				return;
			}
			if (obj as CheckSumVerificationFailedException != null && MessageBox.Show(obj.Message, "Update Error", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
			{
				this.miEnterLicenseKey_Click(this, null);
			}
		}

		/// <summary>
		/// Off the UI thread it re-runs itself through the Dispatcher, so PrintPage only runs once
		/// CheckAccess succeeds; the reason string matches the one ListDevice passes.
		/// </summary>
		private void FormatImage()
		{
			if (!base.Dispatcher.CheckAccess())
			{
				ProjectQueue.PublishGroup(base.Dispatcher, delegate
				{
					this.FormatImage();
				}, DispatcherPriority.Normal);
				return;
			}
			this.PrintPage("Aggregation throttle change");
		}

		/// <summary>
		/// Keeps one GroupContext window: the first message creates it, hooks WindowClosing to
		/// EditAssembly before Show, and later messages only append while MaghubMessageWindow is
		/// non-null.
		/// </summary>
		private void GenerateEditor(IMaghubBetaMessageReceivedArgs args)
		{
			if (this.MaghubMessageWindow != null)
			{
				this.MaghubMessageWindow.AppendMessage(args.Message);
				return;
			}
			this.MaghubMessageWindow = new GroupContext();
			this.MaghubMessageWindow.WindowClosing += this.EditAssembly;
			this.MaghubMessageWindow.AppendMessage(args.Message);
			this.MaghubMessageWindow.Show();
		}

		/// <summary>
		/// Repeats of the stored state are dropped; only a real change is recorded and refreshes
		/// the controls through DeleteEditor.
		/// </summary>
		private void EnableVector(IMagnetoClientConnectionChangedArgs args)
		{
			MagHubClientConnectionState state = (MagHubClientConnectionState)args.State;
			if (state == this._magnetoClientState)
			{
				return;
			}
			this._magnetoClientState = state;
			this.DeleteEditor();
		}

		/// <summary>
		/// Same change filter as EnableVector, but the new state is only recorded and nothing on
		/// screen is updated.
		/// </summary>
		private void GenerateServer(ISentinelClientConnectionChangedArgs args)
		{
			MagHubClientConnectionState state = (MagHubClientConnectionState)args.State;
			if (state == this._sentinelClientState)
			{
				return;
			}
			this._sentinelClientState = state;
		}

		/// <summary>
		/// Cancelling cts runs Close only while reg is alive; the finally disposes reg as soon as
		/// PublishGroup returns, after which cancelling the token no longer closes the window
		/// through this callback.
		/// </summary>
		private void DisposeProcess()
		{
			CancellationTokenSource cts = new CancellationTokenSource();
			CancellationTokenRegistration reg = cts.Token.Register(delegate()
			{
				this.Close();
			});
			try
			{
				ProjectQueue.PublishGroup(base.Dispatcher, delegate()
				{
					this.ClearView(false, cts);
				}, DispatcherPriority.Normal);
			}
			finally
			{
				reg.Dispose();
			}
		}

		private void DeleteBitmap()
		{
			ProjectQueue.PublishGroup(base.Dispatcher, new Action(this.TestProject), DispatcherPriority.Normal);
		}

		/// <summary>
		/// pingServer is refreshed on the calling thread and obj is not read; only PrintPage is
		/// handed to the Dispatcher.
		/// </summary>
		private void ListDevice(IAggregationProcessState obj)
		{
			this.pingServer = PingServer.GetAggregationProcessInfo();
			ProjectQueue.PublishGroup(base.Dispatcher, delegate
			{
				this.PrintPage("Aggregation throttle change");
			}, DispatcherPriority.Normal);
		}

		/// <summary>
		/// Collector status is dropped when there is no license or the mode is Trial; otherwise
		/// args is captured for RestorePackage.
		/// </summary>
		private void SelectMenuItem(ICollectorStatusEventArgs args)
		{
			if (this.License == null)
			{
				return;
			}
			if (this.License.EffectiveMode == LicenseStatusMode.Trial)
			{
				return;
			}
			ProjectQueue.PublishGroup(base.Dispatcher, delegate()
			{
				this.RestorePackage(args);
			}, DispatcherPriority.Normal);
		}

		/// <summary>
		/// The argument is copied and then cleared, so the file is loaded at most once however
		/// often this runs.
		/// </summary>
		private void ProcessView()
		{
			if (!string.IsNullOrWhiteSpace(ServerInvoker.AppArguments.LoadPP2File))
			{
				string loadPP2File = ServerInvoker.AppArguments.LoadPP2File;
				ServerInvoker.AppArguments.LoadPP2File = null;
				this.ClearRegistry(loadPP2File);
			}
		}

		/// <summary>
		/// Consumed once like the pp2 argument; the import task goes to QuoteDrive together with
		/// ExceptionHandler.FindAssistant as its exception callback.
		/// </summary>
		private void FindAction()
		{
			if (!string.IsNullOrWhiteSpace(ServerInvoker.AppArguments.LoadPPWSFile))
			{
				string loadPPWSFile = ServerInvoker.AppArguments.LoadPPWSFile;
				ServerInvoker.AppArguments.LoadPPWSFile = null;
				XmlFileOptionsSymbolDictionary.QuoteDrive(this.ImportWorkspaceAsync(loadPPWSFile, true), new Action<Exception>(ExceptionHandler.FindAssistant));
			}
		}

		/// <summary>
		/// The list is cleared before the loop so it is consumed once. A target whose
		/// SwitchTabToTrace call returns null is skipped: with three targets and only two windows
		/// given, the third never starts.
		/// </summary>
		private void RegisterComponent()
		{
			bool flag = ServerInvoker.AppArguments.TraceTargets == null;
			if (!flag)
			{
				List<string> traceTargets = ServerInvoker.AppArguments.TraceTargets;
				ServerInvoker.AppArguments.TraceTargets = null;
				foreach (string target in traceTargets)
				{
					TraceWindow traceWindow = this.SwitchTabToTrace(true, false, false, false);
					if (traceWindow != null)
					{
						traceWindow.StartNewTrace(target);
					}
				}
			}
		}

		/// <summary>
		/// Ends the process at once with exit code 1, without the Close and Application.Shutdown
		/// that UpdateBuilder performs.
		/// </summary>
		private void CloseServer()
		{
			Environment.Exit(1);
		}

		/// <summary>
		/// obj is not read; SearchMethod always runs before RestoreWorkspace in the queued
		/// delegate.
		/// </summary>
		private void IncreasePane(ISquad obj)
		{
			ProjectQueue.PublishGroup(base.Dispatcher, delegate()
			{
				this.SearchMethod();
				this.RestoreWorkspace();
			}, DispatcherPriority.Normal);
		}

		/// <summary>
		/// IntPtr.Size of 4 means a 32-bit process: wParam is narrowed to uint for SplitPage and
		/// the result widened through long. Any other size goes to NavigateDisk unchanged.
		/// </summary>
		public static IntPtr AttachReference(IntPtr hWnd, int msg, IntPtr wParam)
		{
			if (!IntPtr.Size.Equals(4))
			{
				return MainWindow.NavigateDisk(hWnd, msg, wParam);
			}
			return new IntPtr((long)MainWindow.SplitPage(hWnd, msg, (uint)wParam.ToInt32()));
		}

		/// <summary>
		/// Both branches apply the current License the same way, whatever IsRemoting holds.
		/// </summary>
		private void AddOutline()
		{
			if (this.IsRemoting)
			{
				this.ListVector(this.License);
				return;
			}
			this.ListVector(this.License);
		}

		/// <summary>
		/// Queued with DispatcherPriority.Send, unlike the Normal priority the other handlers in
		/// this class pass.
		/// </summary>
		private void ClearGroup(ILicense license)
		{
			ProjectQueue.PublishGroup(base.Dispatcher, delegate()
			{
				this.ListVector(license);
			}, DispatcherPriority.Send);
		}

		public void ListVector(ILicense license)
		{
			// An unapplied license is applied in its own effective mode before any UI is updated.
			if (!license.Applied)
			{
				license.Apply(license.EffectiveMode);
			}
			RegistryEventArgs.ResolveBitmap(false);
			PageSettings.PublishGroup(new DomainInfo(license));
			// The chained assignment gives the three trial-only items one value: visible only in
			// Trial mode.
			this.previousQuery.Visibility = (this.pf.Visibility = (this.keywordsDisposed.Visibility = ((license.EffectiveMode != LicenseStatusMode.Trial) ? Visibility.Collapsed : Visibility.Visible)));
			// This method only ever makes urlAvailable visible and never collapses it.
			if (!license.IsFreeMode())
			{
				this.urlAvailable.Visibility = Visibility.Visible;
			}
			// Seven items share one value, visible unless the mode is Free; ph below takes the
			// opposite value.
			this.pi.Visibility = (this.lockDisposed.Visibility = (this.userDataCollection.Visibility = (this.pg.Visibility = (this.pp.Visibility = (this.handlerInstance.Visibility = (this.pq.Visibility = ((license.EffectiveMode != LicenseStatusMode.Free) ? Visibility.Visible : Visibility.Collapsed)))))));
			this.ph.Visibility = ((license.EffectiveMode == LicenseStatusMode.Free) ? Visibility.Visible : Visibility.Collapsed);
			// Any non-trial mode renames pg and loads TargetColumnDefinition into both the target
			// and summary column sets.
			bool flag = license.EffectiveMode != LicenseStatusMode.Trial;
			if (flag)
			{
				this.pg.Header = "Register _Plugin";
				this.Connection.TargetColumnDefs.FindXmlFile(TargetColumnCollection.TargetColumnDefinition);
				this.Connection.SummaryColumnDefs.FindXmlFile(TargetColumnCollection.TargetColumnDefinition);
			}
			// Only an invalid license that is not Free gets a dialog; a Free invalid license falls
			// through to the checks below.
			bool flag2 = !license.IsOK;
			if (flag2)
			{
				bool flag3 = license.EffectiveMode != LicenseStatusMode.Free;
				if (flag3)
				{
					AspectResolver window = null;
					bool flag4 = license.ServerCheckPending;
					// A pending server check returns before any dialog, skipping the panel, banner
					// and title updates below.
					if (flag4)
					{
						return;
					}
					// Each reason gets its own dialog, built with Connection and Owner this and
					// shown with IncreasePlugin(false); its return value supplies ActionTaken. The
					// two NodeLoader cases differ only in ForLEG.
					switch (license.InvalidReason)
					{
					case InvalidReason.TrialExpired:
						window = new BitmapType(this.Connection)
						{
							Owner = this
						}.IncreasePlugin(false);
						break;
					case InvalidReason.InvalidAccount:
						window = new NodeLoader(this.Connection)
						{
							Owner = this,
							ForLEG = true
						}.IncreasePlugin(false);
						break;
					case InvalidReason.Expired:
						window = new ActivitySerializer(this.Connection)
						{
							Owner = this
						}.IncreasePlugin(false);
						break;
					case InvalidReason.Overuse:
						window = new DomainAttribute(this.Connection, false)
						{
							Owner = this
						}.IncreasePlugin(false);
						break;
					case InvalidReason.NetworkActivationRevoked:
					case InvalidReason.PortalLicenseExpired:
						window = new RegistryEventArgs(this.Connection, LocalizationResources.Strings.LicenseInvalid)
						{
							Owner = this
						}.IncreasePlugin(false);
						break;
					case InvalidReason.EnterpriseLicenseDeploymentTypeNotSupported:
						window = new NodeLoader(this.Connection)
						{
							Owner = this,
							ForLEG = false
						}.IncreasePlugin(false);
						break;
					default:
						// With no MessageForUser, the {2} slot of the default format is empty. A
						// matching exception bundle type shows its short message instead, and the
						// two corruption reasons replace the text with entitled and effective mode
						// names.
						if (string.IsNullOrEmpty(license.MessageForUser))
						{
							bool flag5 = license.ExceptionBundle != null && license.ExceptionBundle.FullTypeName == typeof(FeatureUnavailableInThisProductVersionException).FullName;
							if (flag5)
							{
								MessageBox.Show(license.ExceptionBundle.ShortDisplayMessage, ServerInvoker.AppName, MessageBoxButton.OK);
							}
							else
							{
								string text = string.Format(LocalizationResources.Strings.LicenseActivationFailedDefaultMessage, license.InvalidReason, Environment.NewLine, license.MessageForUser);
								bool flag6 = license.InvalidReason == InvalidReason.ActivationCorrupt || license.InvalidReason == InvalidReason.InvalidLocalUseActivationSignature;
								if (flag6)
								{
									text = string.Concat(new string[]
									{
										LocalizationResources.Strings.LicenseActivationFailedStartMessage,
										license.GetEntitledModeName(),
										LocalizationResources.Strings.LicenseActivationFailedMidSentence,
										license.GetEffectiveModeName()
									});
								}
								MessageBoxResult messageBoxResult = MessageBox.Show(text, ServerInvoker.AppName, MessageBoxButton.OK);
							}
						}
						else if (!string.IsNullOrEmpty(license.MessageForUser))
						{
							MessageBox.Show(license.MessageForUser, ServerInvoker.AppName, MessageBoxButton.OK);
						}
						// Every default path ends in the ActivitySettings dialog, after whichever
						// message box was shown.
						window = new ActivitySettings(this.Connection)
						{
							Owner = this
						}.IncreasePlugin(false);
						break;
					}
					// Cancel leaves the UI as set above; OK and LicenseCleared shut the app down;
					// isPortalLicense applies the window's new license; Save changes the effective
					// mode. Any other result falls through to the entitlement checks.
					if (window.ActionTaken == ClientSetsQuery.Cancel)
					{
						return;
					}
					if (window.ActionTaken == ClientSetsQuery.OK)
					{
						this.UpdateBuilder();
						return;
					}
					if (window.ActionTaken == ClientSetsQuery.isPortalLicense)
					{
						window.NewLicense.Apply(window.EffectiveMode);
						return;
					}
					if (window.ActionTaken == ClientSetsQuery.Save)
					{
						ILicense license2 = LicenseService.ChangeEffectiveMode(window.EffectiveMode);
						return;
					}
					if (window.ActionTaken == ClientSetsQuery.LicenseCleared)
					{
						this.UpdateBuilder();
						return;
					}
				}
			}
			// A license that is not entitled shuts the application down.
			if (!license.Entitled)
			{
				this.UpdateBuilder();
				return;
			}
			// Free mode hosts a single DeviceContext control in pr, created once; leaving Free
			// clears pr and drops ot so a later Free license builds it again.
			if (license.EffectiveMode == LicenseStatusMode.Free)
			{
				if (this.ot == null)
				{
					DeviceContext deviceContext = new DeviceContext(this.Connection);
					this.ot = deviceContext.ii;
					int num = this.pr.Children.Add(this.ot);
				}
			}
			else if (this.ot != null)
			{
				this.pr.Children.Clear();
				this.ot = null;
			}
			this.ViewPackage();
			// os holds the mode AttachMemory last recorded, so the title and startup dialogs rerun
			// only when the mode differs.
			bool flag8 = license.EffectiveMode != this.os;
			if (flag8)
			{
				this.AttachMemory();
			}
			// The message box appears only for a license with no invalid reason; ViewPackage may
			// also have put the same text in the banner.
			bool flag9 = license.InvalidReason == InvalidReason.None && !string.IsNullOrEmpty(license.MessageForUser);
			if (flag9)
			{
				MessageBoxResult messageBoxResult2 = MessageBox.Show(license.MessageForUser, ServerInvoker.AppName, MessageBoxButton.OK);
			}
		}

		/// <summary>
		/// Picks banner text and title, falls back to MessageForUser, and rewrites the banner only
		/// when either changed.
		/// </summary>
		private void ViewPackage()
		{
			string text = "";
			string text2 = "";
			if (this.License.IsSubscription)
			{
				if (this.License.SubscriptionStatus == SubscriptionStatus.Grace)
				{
					text = LocalizationResources.Strings.SubscriptionInGraceInfoMessage;
					text2 = LocalizationResources.Strings.SubscriptionInGraceInfoMessageTitle;
				}
				else if (this.License.SubscriptionStatus == SubscriptionStatus.Expired)
				{
					text2 = LocalizationResources.Strings.SubscriptionExpiredInfoMessageTitle;
					text = LocalizationResources.Strings.SubscriptionExpiredInfoMessage;
				}
			}
			else
			{
				DateTime? stopDate = this.License.StopDate;
				DateTime dateTime = DateTime.Now + TimeSpan.FromDays(7.0);
				// A stop date at least seven days after now uses FocusKeysDisposed both as the
				// title and as the prefix before the formatted date.
				if (stopDate != null && stopDate.GetValueOrDefault() >= dateTime)
				{
					text2 = LocalizationResources.Strings.FocusKeysDisposed;
					string focusKeysDisposed = LocalizationResources.Strings.FocusKeysDisposed;
					stopDate = this.License.StopDate;
					dateTime = stopDate.Value;
					text = focusKeysDisposed + dateTime.ToString(LocalizationResources.Strings.ExpirationDateFormat) + LocalizationResources.Strings.DaysFromNow;
				}
				else if (!this.License.Registered || this.GeneralSettings.HideMaintReminderTill >= DateTime.Now)
				{
					// Collapsing here is not final: text stays empty, so the fallback below can
					// still show MessageForUser and make px visible again.
					this.px.Visibility = Visibility.Collapsed;
				}
				else
				{
					text2 = LocalizationResources.Strings.MaintenanceReminderTitle;
					if (this.License.MaintenanceGoodThrough < DateTime.Now)
					{
						string expiredMessage = LocalizationResources.Strings.ExpirationWarningMessageExpired;
						dateTime = this.License.MaintenanceGoodThrough;
						text = expiredMessage + dateTime.ToString(LocalizationResources.Strings.ExpirationDateFormat);
					}
					else if ((this.License.MaintenanceGoodThrough - DateTime.Now).TotalDays < 21.0)
					{
						string messageStart = LocalizationResources.Strings.ExpirationWarningMessageA;
						double totalDays = (this.License.MaintenanceGoodThrough - DateTime.Now).TotalDays;
						string days = totalDays.ToString("#0");
						string messageMiddle = LocalizationResources.Strings.ExpirationWarningMessageB;
						dateTime = this.License.MaintenanceGoodThrough;
						text = messageStart + days + messageMiddle + dateTime.ToString(LocalizationResources.Strings.ExpirationDateFormat);
					}
					else
					{
						text = "";
					}
				}
			}
			if (string.IsNullOrEmpty(text))
			{
				text = this.License.MessageForUser;
				text2 = LocalizationResources.Strings.MaintenanceReminderTitle;
			}
			if (!string.IsNullOrEmpty(text))
			{
				// Trimmed text and title are compared so an unchanged message does not reset the
				// banner or re-show it.
				if (this.py.Text.Trim() != text.Trim() || (this.qa.Content as string) != text2)
				{
					this.py.Text = text;
					this.qa.Content = text2;
					this.px.Visibility = Visibility.Visible;
				}
			}
			else
			{
				this.px.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Closes this window first, then shuts down the whole application.
		/// </summary>
		internal void UpdateBuilder()
		{
			base.Close();
			Application.Current.Shutdown();
		}

		/// <summary>
		/// On the UI thread it blocks on AllocateFile through GetAwaiter().GetResult(), which
		/// rethrows the task's own exception instead of an AggregateException. A null result shows
		/// nothing.
		/// </summary>
		private void FindPartition()
		{
			if (!base.Dispatcher.CheckAccess())
			{
				ProjectQueue.PublishGroup(base.Dispatcher, delegate()
				{
					this.FindPartition();
				}, DispatcherPriority.Normal);
				return;
			}
			IEnumerable<ClientSet> enumerable = ActivityTable.AllocateFile().GetAwaiter().GetResult();
			if (enumerable == null)
			{
				return;
			}
			bool? flag = new SelectionQueue(enumerable)
			{
				Owner = MainWindow.Instance
			}.ShowDialog();
		}

		/// <summary>
		/// BuildClient runs before the modal DomainAttribute dialog; FindPartition waits for
		/// ShowDialog to return.
		/// </summary>
		private void EnableReference()
		{
			if (!base.Dispatcher.CheckAccess())
			{
				ProjectQueue.PublishGroup(base.Dispatcher, delegate()
				{
					this.EnableReference();
				}, DispatcherPriority.Normal);
				return;
			}
			this.BuildClient();
			bool? flag = new DomainAttribute(this.Connection, true)
			{
				Owner = this
			}.ShowDialog();
			this.FindPartition();
		}

		/// <summary>
		/// ShowWelcomeScreen values of 0 or more, -2, or Free mode open the modeless welcome window
		/// and defer FindPartition to its Closed event. For example, -1 outside Free mode skips it
		/// and runs FindPartition then QuoteVector directly.
		/// </summary>
		private void OrderFunction()
		{
			if (!base.Dispatcher.CheckAccess())
			{
				ProjectQueue.PublishGroup(base.Dispatcher, delegate()
				{
					this.OrderFunction();
				}, DispatcherPriority.Normal);
				return;
			}
			int forcedWelcome = Settings.GetClientSettings().General.ShowWelcomeScreen;
			bool flag = forcedWelcome >= 0 || forcedWelcome == -2 || this.License.EffectiveMode == LicenseStatusMode.Free;
			if (flag)
			{
				this.ou = new FunctionContext(this.Connection, forcedWelcome >= 0)
				{
					Owner = this
				};
				this.ou.Show();
				this.ou.Closed += delegate(object sender, EventArgs e)
				{
					this.FindPartition();
				};
			}
			else
			{
				this.FindPartition();
				this.QuoteVector();
			}
		}

		/// <summary>
		/// Records the mode in os first so ListVector sees it as current. Non-Free portal or
		/// offline licenses go through EnableReference; the rest run OrderFunction, then
		/// BuildClient. EditPackage is always queued afterwards.
		/// </summary>
		private void AttachMemory()
		{
			this.os = this.License.EffectiveMode;
			base.Title = string.Format("{0} {1}", LocalizationResources.Strings.ProductMenuText, this.License.GetEffectiveModeName());
			bool flag = this.License.EffectiveMode != LicenseStatusMode.Free && this.License.Source == EntitlementSource.PortalOrOfflineLicense;
			if (flag)
			{
				this.EnableReference();
			}
			else
			{
				this.OrderFunction();
				this.BuildClient();
			}
			ProjectQueue.PublishGroup(base.Dispatcher, delegate()
			{
				this.EditPackage();
			}, DispatcherPriority.Normal);
		}

		/// <summary>
		/// Every trace window gets queryHandle set, but QuoteDrive runs on all of them only in Free
		/// mode and otherwise just on the active one.
		/// </summary>
		private void QuoteVector()
		{
			foreach (TraceWindow traceWindow in this.traceWindows)
			{
				traceWindow.queryHandle = true;
				bool flag = this.License.EffectiveMode == LicenseStatusMode.Free || traceWindow.IsActive;
				if (flag)
				{
					traceWindow.QuoteDrive();
				}
			}
		}

		/// <summary>
		/// Acts only on a visible welcome window. The keep test uses &gt; 0 where OrderFunction
		/// uses &gt;= 0, so a setting of 0 closes the window here and clears ou.
		/// </summary>
		public void JoinMenuItem()
		{
			if (this.ou != null)
			{
				bool isVisible = this.ou.IsVisible;
				if (isVisible)
				{
					int forcedWelcome = Settings.GetClientSettings().General.ShowWelcomeScreen;
					bool flag2 = forcedWelcome > 0 || forcedWelcome == -2 || this.License.EffectiveMode == LicenseStatusMode.Free;
					if (flag2)
					{
						this.ou.Deactivated += this.ou.Window_Deactivated;
						bool flag3 = this.ou.Activate();
					}
					else
					{
						this.ou.Close();
						this.ou = null;
					}
				}
			}
		}

		/// <summary>
		/// Only a WindowList activation refreshes the title and calls QuoteDrive on that window.
		/// </summary>
		private void dockSite_WindowActivated(object sender, DockingWindowEventArgs args)
		{
			if (this.mainDockingManager.ActiveWindow as WindowList != null)
			{
				this.DisconnectDatabase();
				WindowList windowList = this.mainDockingManager.ActiveWindow as WindowList;
				if (windowList != null)
				{
					windowList.QuoteDrive();
				}
			}
		}

		/// <summary>
		/// When a TraceWindow is active, the prefix comes from _activeTraceWindow, not from
		/// ActiveWindow, e.g. "&lt;trace title&gt; - &lt;product&gt; &lt;mode&gt;".
		/// </summary>
		private void DisconnectDatabase()
		{
			if (this.mainDockingManager.ActiveWindow is TraceWindow)
			{
				this.Title = string.Format("{0} - {1} {2}", this._activeTraceWindow.Title, LocalizationResources.Strings.ProductMenuText, this.License.GetEffectiveModeName());
			}
			else
			{
				this.Title = string.Format("{0} {1}", LocalizationResources.Strings.ProductMenuText, this.License.GetEffectiveModeName());
			}
		}

		private void dockSite_WindowDeactivated(object sender, DockingWindowEventArgs args)
		{
			bool flag = this.mainDockingManager.ActiveWindow as WindowList != null;
			if (flag)
			{
				WindowList windowList = this.mainDockingManager.ActiveWindow as WindowList;
				if (windowList != null)
				{
					windowList.NavigateControl();
				}
			}
		}

		/// <summary>
		/// The enum member's name is used as the theme name string.
		/// </summary>
		private void ToggleStream(ThemeName newTheme)
		{
			ThemeManager.CurrentTheme = newTheme.ToString();
		}

		private void ImportPP2File_Click(object sender, RoutedEventArgs e)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog
			{
				FileName = "traceroute",
				DefaultExt = ".pp2",
				ShowReadOnly = true,
				ReadOnlyChecked = true,
				Filter = "IxdaRex v2 Format (.pp2)|*.pp2"
			};
			bool? flag = openFileDialog.ShowDialog();
			bool flag2 = true;
			// Only a dialog result of true imports; false or null does nothing.
			if (flag.GetValueOrDefault() == flag2 && flag != null)
			{
				this.ClearRegistry(openFileDialog.FileName);
			}
		}

		/// <summary>
		/// Prefers the window SwitchTabToTrace supplies, else reuses the first trace window not
		/// running after UnregisterPane(true). If neither exists, it throws a mode-specific message
		/// to the caller, which neither shown caller catches.
		/// </summary>
		private void ClearRegistry(string filename)
		{
			TraceWindow traceWindow = this.SwitchTabToTrace(true, true, false, false);
			if (traceWindow == null)
			{
				foreach (TraceWindow traceWindow2 in this.traceWindows)
				{
					if (!traceWindow2.vm.IsRunning)
					{
						traceWindow = traceWindow2;
						traceWindow.vm.UnregisterPane(true);
						break;
					}
				}
			}
			bool flag2 = traceWindow == null;
			if (flag2)
			{
				bool flag3 = this.License.EffectiveMode == LicenseStatusMode.Free;
				if (flag3)
				{
					throw new Exception("Your max number of allowable targets in the Trial version has been reached. To import this pp2 file you need to either close an existing window or get a valid license key.\r\n\r\nSelect Help > Activate to enter a license key.");
				}
				bool flag4 = this.License.EffectiveMode == LicenseStatusMode.Standard;
				if (flag4)
				{
					throw new Exception("You've reached your license's maximum number of allowable targets. To import this pp2 file you need to close a window.");
				}
				throw new Exception("Your max number of allowable targets in the Lite version has been reached. To import this pp2 file you need to close a window.");
			}
			else
			{
				XmlFileOptionsSymbolDictionary.QuoteDrive(traceWindow.SearchMenu(filename), new Action<Exception>(ExceptionHandler.FindAssistant));
			}
		}

		private void SaveTargetListFile_Click(object sender, RoutedEventArgs e)
		{
			SummaryWindow summaryWindow = this.GetSummaryWindow();
			bool flag = summaryWindow == null;
			if (flag)
			{
				MessageBox.Show(this, "This function requires an active trace window to save a target list from!");
			}
			else
			{
				// The suggested file name is built from the summary model's name and the
				// .targetlist extension.
				string text = ToolbarConverterSymbolDictionary.PublishGroup(summaryWindow.summaryModel.Name, ".targetlist", false);
				SaveFileDialog saveFileDialog = new SaveFileDialog
				{
					FileName = text,
					DefaultExt = ".targetlist",
					Filter = "IxdaRex Target List Files (.targetlist)|*.targetlist"
				};
				bool? flag2 = saveFileDialog.ShowDialog();
				bool flag3 = true;
				if (flag2.GetValueOrDefault() == flag3 && flag2 != null)
				{
					IEnumerable<BookmarkEventArgs> list = summaryWindow.summaryModel.IncreasePlugin();
					List<string> list2 = new List<string>();
					foreach (BookmarkEventArgs bookmarkEventArgs in list)
					{
						// Each line is "target alias", for example "host1 Router", as the load reads it.
						list2.Add(string.Format("{0} {1}", bookmarkEventArgs.Collector.OriginalTarget, bookmarkEventArgs.lo.AliasName));
					}
					File.WriteAllLines(saveFileDialog.FileName, list2);
				}
			}
		}

		private void LoadTargetListFile_Click(object sender, RoutedEventArgs e)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog
			{
				FileName = "New Session",
				DefaultExt = ".targetlist",
				ShowReadOnly = true,
				ReadOnlyChecked = true,
				Filter = "IxdaRex Target List Files (.targetlist)|*.targetlist"
			};
			bool? flag = openFileDialog.ShowDialog();
			bool flag2 = true;
			// Same true-only check as the pp2 import, written with a non-short-circuit &.
			if (flag2 == flag.GetValueOrDefault() & flag != null)
			{
				string fileName = openFileDialog.FileName;
				// Only empty lines are dropped; whitespace-only lines and the alias part of each
				// line reach RegisterCondition unchanged.
				IEnumerable<string> aTargets = from f in File.ReadAllLines(fileName)
				where !string.IsNullOrEmpty(f)
				select f;
				// The session is named after the file, e.g. "lab.targetlist" becomes "lab".
				this.RegisterCondition(Path.GetFileNameWithoutExtension(fileName), aTargets);
			}
		}

		/// <summary>
		/// Outside Pro mode both controls are hidden; in Pro mode lastGenerator shows and
		/// wrapperPosition shows only while IsMagnetoEnabled is false.
		/// </summary>
		public void DeleteEditor()
		{
			if (!base.Dispatcher.CheckAccess())
			{
				ProjectQueue.PublishGroup(base.Dispatcher, delegate()
				{
					this.DeleteEditor();
				}, DispatcherPriority.Normal);
				return;
			}
			bool flag = !LicenseService.GetCurrent().IsProMode();
			if (flag)
			{
				this.wrapperPosition.Visibility = Visibility.Collapsed;
				this.lastGenerator.Visibility = Visibility.Collapsed;
			}
			else
			{
				this.wrapperPosition.Visibility = (this.IsMagnetoEnabled ? Visibility.Collapsed : Visibility.Visible);
				this.lastGenerator.Visibility = Visibility.Visible;
			}
		}

		public Task AddTargetsAsync(string sessionName, IEnumerable<string> aTargets, MemoryDictionary summary, TimeSpan interval, string description, long recordId = 0L)
		{
			// Both branches build the same Activity, because a recordId of 0 is passed as 0 either
			// way.
			Activity activity;
			if (recordId != 0L)
			{
				activity = new Activity(DeviceToken.colorInstance, aTargets, summary, interval, description, recordId);
			}
			else
			{
				activity = new Activity(DeviceToken.colorInstance, aTargets, summary, interval, description, 0L);
			}
			string text = sessionName;
			Task batchTask = activity.BatchTask;
			// BuilderManager receives the session name, the activity's BatchTask, its CancelToken
			// and a half-second interval before the activity is started below.
			BuilderManager builderManager = BuilderManager.NavigateControl(text, batchTask, MainWindow.Instance, null, TimeSpan.FromSeconds(0.5), true, activity.CancelToken, false, activity, false);
			// Task.Run with a Func<Task> returns a proxy that completes when the inner task from
			// QuoteBookmark completes.
			return Task.Run(new Func<Task>(activity.QuoteBookmark));
		}

		/// <summary>
		/// Shows a fixed notice owned by this window and does nothing else.
		/// </summary>
		private void ListNode()
		{
			MessageBox.Show(this, "Feature not yet available");
		}
	}
}
