/*
 * Handlers for the main window's menu actions: activating a license key, testing the cloud
 * connection, saving a trace through a save dialog, and showing a timed popup message. Failures in
 * license activation and the connection test go to ExceptionHandler.FindAssistant. The popup
 * routine moves itself onto the UI thread, calls DeployOptions before building a new popup and
 * again when its delay ends, and shares _popupCancelToken with whatever cancels that delay.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using Seldevel.Licensing;

namespace IxdaRex.WPF
{
	public partial class MainWindow : Window, INotifyPropertyChanged, IMainWindow
	{
		private async void ActivateLicense_Click(object sender, RoutedEventArgs e)
		{
			px.Visibility = Visibility.Collapsed;
			py.Text = "";

			// The try block keeps a failed validation or apply from escaping this async void
			// handler and crashing the application.
			try
			{
				var licenseResult = await LicenseService.ValidateLicenseKey(License.LicenseKeyCode, License.Username, License.Email, ControlOptions.colorInstance);
				LicenseService.ApplyLicense(licenseResult.ID, licenseResult.EffectiveMode);
			}
			catch (Exception ex)
			{
				ExceptionHandler.FindAssistant(ex);
			}
		}

		private async void TestCloudConnect_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				var isConnected = await PingServer.TestCloudConnectConnection();
				// A message box appears only on success; a false result shows nothing.
				if (isConnected) { MessageBoxResult result = MessageBox.Show(MemoryConverter.PublishGroup(50138)); }
			}
			catch (Exception ex)
			{
				ExceptionHandler.FindAssistant(ex);
			}
		}

		private async void SaveTraceAs(bool immediate)
		{
			var activeTrace = AllocateFile();
			// Falls back to the last trace window matching the predicate when there is no
			// allocated trace or it has no collector.
			if (activeTrace == null || !activeTrace.vm.HasCollector)
			{
				activeTrace = traceWindows.LastOrDefault(CachedLambdas.colorInstance.EnableVector);

				if (activeTrace == null) { return; }

				// Outside trial mode, the fallback window is also brought to the front.
				if (License.EffectiveMode != LicenseStatusMode.Trial)
				{
					activeTrace.Activate();
				}
			}
			string activeTraceFileName = Utils.ToolbarConverterSymbolDictionary.PublishGroup(activeTrace.vm.TargetHost.PreferredName, MemoryConverter.PublishGroup(20176), false);
			var activeTraceFilePath = new SaveFileDialog()
			{
				FileName = activeTraceFileName,
				DefaultExt = MemoryConverter.PublishGroup(20176),
				Filter = MemoryConverter.PublishGroup(50179)
			};
			// ShowDialog returns a nullable bool, so a cancelled dialog saves nothing.
			if (activeTraceFilePath.ShowDialog() == true)
			{
				string filePath = Utils.ToolbarConverterSymbolDictionary.PublishGroup(activeTraceFilePath.FileName, MemoryConverter.PublishGroup(20176), true);
				await activeTrace.EnableEmulator(filePath, immediate);
			}
		}

		public async void DisposeBuilder(string message, string title, Brush brush, bool immediate = false, UIElement popupTarget = null, int durationSeconds = 0)
		{
			// Off the UI thread, the call re-queues itself with the same arguments and returns.
			if (!Dispatcher.CheckAccess())
			{
				ProjectQueue.PublishGroup(Dispatcher, new Action(() => DisposeBuilder(message, title, brush, immediate, popupTarget, durationSeconds)), DispatcherPriority.Normal);
				return;
			}

			try
			{
				DeployOptions();
				var popupContent = new ViewToken(message, title, brush, immediate);

				UIElement builderReference;
				// Target order: explicit popupTarget, then the allocated file's panel, then the
				// summary window's panel.
				if (popupTarget == null)
				{
					builderReference = AllocateFile()?.controlPanel.TransDest;
					builderReference = builderReference ?? GetSummaryWindow().controlPanel.TransDest;
				}
				else
				{
					builderReference = popupTarget;
				}
				popupTarget = builderReference;

				_activePopupMessage = new Popup()
				{
					AllowsTransparency = true,
					StaysOpen = false,
					IsOpen = true,
					PlacementTarget = popupTarget,
					Child = popupContent
				};
				popupContent.MouseDown += (s, e) => DeployOptions();

				// Zero or negative durations become five seconds; for example, -3 gives 5.
				durationSeconds = durationSeconds > 0 ? durationSeconds : 5;

				_popupCancelToken = new CancellationTokenSource();
				// Cancelling the token makes the delay throw OperationCanceledException, which is
				// swallowed.
				await Task.Delay(TimeSpan.FromSeconds(durationSeconds), _popupCancelToken.Token);
				DeployOptions();
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception)
			{
				// Any other error is rethrown with the title prefixed to the message when a title
				// is given.
				message = string.IsNullOrEmpty(title) ? message : StoreCollection.PublishGroup(title, MemoryConverter.PublishGroup(13365), message);
				throw new Exception(OptionsDesigner.PublishGroup(MemoryConverter.PublishGroup(50260), message));
			}
		}
	}
}
