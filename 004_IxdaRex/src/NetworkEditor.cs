/*
 * Window that puts an icon in the notification area with a single context-menu item that shuts the
 * application down. The first click on the icon creates a StreamInvoker popup in the bottom-right
 * corner of the work area, and later clicks make that popup visible again.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using MenuItem = System.Windows.Forms.ToolStripMenuItem;

namespace IxdaRex
{
	public partial class NetworkEditor : Window
	{
		private NotifyIcon colorInstance;

		private StreamInvoker popup;

		public NetworkEditor()
		{
			InitializeComponent();
			colorInstance = new NotifyIcon();
			Stream resourceStream = System.Windows.Application.GetResourceStream(new Uri(MemoryConverter.PublishGroup(31025))).Stream;
			colorInstance.Icon = new Icon(resourceStream);
			colorInstance.Visible = true;
			System.Windows.Forms.ContextMenuStrip contextMenu = new System.Windows.Forms.ContextMenuStrip();
			MenuItem menuItem = new MenuItem(MemoryConverter.PublishGroup(5529));
			menuItem.Click += OnCloseClick;
			contextMenu.Items.AddRange(new MenuItem[1] { menuItem });
			colorInstance.ContextMenuStrip = contextMenu;
			colorInstance.Click += delegate
			{
				if (popup == null)
				{
					Rect workArea = SystemParameters.WorkArea;
					popup = new StreamInvoker();
					// Aligns the popup's right and bottom edges with the work area's; e.g. a
					// 300-wide popup on a 1920-wide work area gets Left 1620.
					popup.Left = workArea.Right - popup.Width;
					popup.Top = workArea.Bottom - popup.Height;
					popup.Show();
				}
				else
				{
					popup.Visibility = System.Windows.Visibility.Visible;
				}
			};
		}

		/// <summary>
		/// Closes the popup and hides the tray icon before closing this window and shutting the
		/// application down.
		/// </summary>
		private void OnCloseClick(object sender, System.EventArgs e)
		{
			if (popup != null)
			{
				popup.Close();
			}
			colorInstance.Visible = false;
			Close();
			System.Windows.Application.Current.Shutdown();
		}
	}
}
