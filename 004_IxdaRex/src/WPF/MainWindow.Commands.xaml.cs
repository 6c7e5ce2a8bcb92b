/*
 * Screen-level commands of the main window: tracing a set of hosts into a summary window,
 * capturing a focused trace or summary window as a PNG to the clipboard or a file, and importing a
 * workspace file. Each command resolves its target window from the docking manager's active window
 * or the focus state of the open windows. Workspace import closes the running squad before
 * importing and reopens it if the import hits an edit lock. After a successful import, the visible
 * legacy trace and summary windows are reopened. Failures are routed to
 * ExceptionHandler.FindAssistant.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

using CoreLib;

using Seldevel.Controller;
using Seldevel.Persistence;

using ActiproSoftware.Windows.Controls.Docking;

namespace IxdaRex.WPF {
	public partial class MainWindow : Window, IMainWindow, INotifyPropertyChanged {
		public async void TraceHosts(string type, IEnumerable<string> hosts) {
			try {
				// The active docking window decides the target; a null or other window type falls
				// through to the lookups below.
				var baseWindow=	mainDockingManager.ActiveWindow as DockingWindow;
				
				// Falls back to an active summary window, then to the all-targets summary, so
				// sumWindow is null only when AllTargetsSummaryWindow is null.
				var sumWindow=(baseWindow as SummaryWindow) ?? this.summaryWindows.FirstOrDefault(a => a.IsActive)
					?? AllTargetsSummaryWindow;
				
				var wwWindow=(baseWindow as TraceWindow) ?? this.traceWindows.FirstOrDefault(a => a.IsActive);
				if(sumWindow!=null) {
					// The all-targets summary is never traced into directly; a new summary window
					// of the given type is created instead, and it inherits the selected test
					// host.
					if(sumWindow.Equals(AllTargetsSummaryWindow)) {
						sumWindow=CreateSummaryWindow(type);
						if(wwWindow!=null) {
							sumWindow.controlPanel.TestHostComboBox.SelectedItem=wwWindow.controlPanel.TestHostComboBox.SelectedItem;
						} else {
							sumWindow.controlPanel.TestHostComboBox.SelectedItem=AllTargetsSummaryWindow.controlPanel.TestHostComboBox.SelectedItem;
						}
					}
				} else {
					if(wwWindow!=null) {
						sumWindow=CreateSummaryWindow(type);
						sumWindow.controlPanel.TestHostComboBox.SelectedItem=wwWindow.controlPanel.TestHostComboBox.SelectedItem;
					} else {
						sumWindow=CreateSummaryWindow(type);
					}
				}
				
				// Interval, config ID and sentinel ID are read from the resolved window, so new
				// targets match that window's settings.
				var interval=sumWindow.LastTraceInterval;
				var baseTargetHost=sumWindow.ConfigID;
				long iD=0;
				if(IsMagnetoEnabled) {
					// A selection that is not a ComboBoxSentinelItem gives null; IndexOf then
					// returns -1 and the ID stays 0.
					var item=sumWindow.controlPanel.TestHostComboBox.SelectedItem as ComboBoxSentinelItem;
					sumWindow.controlPanel.TestHostComboBox.SelectedIndex=sumWindow.controlPanel.TestHostComboBox.Items.IndexOf(item);
					iD=(item?.SentinelInfo?.ID).GetValueOrDefault();
				}

				// For example, type "ping" sends the command "net diag ping >nul".
				await AddTargetsAsync("net diag "+type+" >nul", hosts, sumWindow.summaryModel, interval, baseTargetHost, iD);
			} catch(Exception ex) {
				ExceptionHandler.FindAssistant(ex);
			}
		}
		
		public async void CopyScreenshotToClipboard() {
			try {
				// With no focused trace or summary window, the whole screen is copied instead.
				var win=BaseTraceWindows.FirstOrDefault(a => a.IsFocused);
				if(win==null) {
					CopyScreen();
					return;
				}
				
				var image=await screenshotter.Value.TakeScreenshot(win);
				// The image is encoded to memory and rewound to position 0 so BitmapImage reads it
				// from the start.
				using(var mem=new MemoryStream()) {
					image.Save(mem);
					mem.Position=0;
					var src=new BitmapImage();
					src.BeginInit();
					src.StreamSource=mem;
					src.EndInit();
					Clipboard.SetImage(src);
				}
			} catch(Exception ex) {
				ExceptionHandler.FindAssistant(ex);
			}		
		}
		
		public async void SaveScreenshotToFile() {
			var win=BaseTraceWindows.FirstOrDefault(a => a.IsFocused);
			if(win==null) {
				CopyScreen();
				return;
			}
			
			var image=await screenshotter.Value.TakeScreenshot(win);
			
			// Stays empty for a focused window that is neither a TraceWindow nor a SummaryWindow,
			// leaving the dialog's file name blank.
			var filename="";
			if(win is TraceWindow) {
				filename=Utils.ToolbarConverterSymbolDictionary.PublishGroup(((TraceWindow)win).vm.TargetHost.PreferredName, ".png", false);
			} else if(win is SummaryWindow) {
				filename=((SummaryWindow)win).summaryModel.Name;
			}
				
			var dialog=new Microsoft.Win32.SaveFileDialog();
			dialog.FileName=filename;
			dialog.DefaultExt=".png";
			dialog.Filter="PNG File (.png)|*.png";
			if(dialog.ShowDialog()==true) {
				try {
					using(var mem=new FileStream(dialog.FileName, System.IO.FileMode.Create)) {
						image.Save(mem);
					}
				} catch(Exception ex) {
					ExceptionHandler.FindAssistant(ex);
				}
			}
		}
		
		internal async Task ImportWorkspaceAsync(string fileName, bool option) {
			// The running squad's GUID is recorded before closing it, so it can be reopened if the
			// import fails on an edit lock; with no running squad it is empty.
			var id=await PingServer.GetRunningSquadAsync();
			string originalSquadGuid=id==null?string.Empty:id.Guid.ToString();
			
			WorkspaceImportReport import=null;
			try {
				PingServer.CloseDownSquad();
				import=WorkspaceImporter.Import(
					PingServer,
					fileName,
					option,
					ex => ExceptionHandler.FindAssistant(ex)
				);
				
			} catch(SquadEditLockException) {
				// On an edit lock, the original squad is reopened and the project list is shown,
				// and nothing else is done.
				var result=PingServer.OpenSquad(originalSquadGuid);
				
				(new ProjectList()).Show();
				return;
			}
			// A null report ends the import without showing progress.
			if(import==null) return;
			
			// The progress view is bound to the import task and its cancel token, so the user can
			// cancel while the workspace loads.
			var progressView=BuilderManager.NavigateControl(
				"Loading Workspace",
				import.ImportTask.Value,
				Instance,
				null,
				TimeSpan.FromSeconds(0.5),
				true,
				import.ImportOperation?.CancelToken, false, import.ImportOperation, false
			);
			
			// Legacy reopening waits until the import finishes and knowledge bases are migrated.
			var complete=await import.ImportTask.Value;
			
			SessionManager.MigrateKnowledgeBases(complete.WorkspaceState);

			SearchMethod();
			
			if(complete.LegacyWorkspaceResult!=null) {
				foreach(var item in complete.LegacyWorkspaceResult.ImportTargetResults) {
					// Only targets marked visible get a window, and each of their visible time
					// graphs is restored.
					if(!item.LegacyTarget.IsVisible) continue;
					
					var trace=OpenTraceWindow(item.Collector, true);
					if(trace!=null) {
						foreach(var time in item.VisibleTimeGraphs) {
							trace.vm.ListImage(time);
						}
					}
				}
				foreach(var item in complete.LegacyWorkspaceResult.ImportSummaryResults) {
					if(!item.LegacySummary.IsVisible) continue;
					var summary=OpenSummaryWindow(item.Summary.UniqueID);
					if(summary!=null) {
						summary.Activate();
						foreach(var time in item.VisibleTimeGraphs) {
							// Each tuple's two items are passed to the summary model for every
							// visible time graph.
							summary.summaryModel.DisconnectDatabase(time.Item1, time.Item2);
						}
					}
				}
			}
		}
		
		async void ImportWorkspace() {
			var dialog=new Microsoft.Win32.OpenFileDialog();
			dialog.ShowReadOnly=true;
			dialog.ReadOnlyChecked=true;
			dialog.Filter="All Files (*.*)|*.*";
			if(dialog.ShowDialog()!=true) return;
			
			try {
				// Answering Yes sets the option flag passed to the importer, and No clears it.
				var option=MessageBox.Show("Continue?", "Import Workspace", MessageBoxButton.YesNo)==MessageBoxResult.Yes;
				await ImportWorkspaceAsync(dialog.FileName, option);
			} catch(OperationCanceledException) {
			} catch(Exception ex) {
				ExceptionHandler.FindAssistant(ex);
			}
		}
	}
}
