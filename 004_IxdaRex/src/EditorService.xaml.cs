/*
 * Builds a window showing license debug text: the machine MD5 value, the license serialized as
 * indented JSON, and the license service's debug lines joined together. If that last call throws,
 * a fallback text is appended in its place. Leading and trailing '=' and newline characters are
 * trimmed off.
 */
using Newtonsoft.Json;
using System;
using System.Windows;
using IxdaRex.WPF;

namespace IxdaRex;

/// <summary>
/// EditorService.xaml 的交互逻辑
/// </summary>
public partial class EditorService : Window
{
	public EditorService()
	{
		InitializeComponent();
		//显示授权调试信息
		var description = string.Empty;
		description = string.Concat(MemoryConverter.PublishGroup(12357), ServerInvoker.MachineMD5);
		description = string.Concat(description, MemoryConverter.PublishGroup(12400), JsonConvert.SerializeObject(MainWindow.Instance.License, Formatting.Indented));
		description = string.Concat(description, MemoryConverter.PublishGroup(12403));
		try {
			description = string.Concat(description, string.Join(MemoryConverter.PublishGroup(12400), MainWindow.Instance.LicenseService.GetDebugInfo(true, true)));
		}
		catch {
			description = string.Concat(description, MemoryConverter.PublishGroup(12440));
		}
		TextBox.Text = description.Trim('=', '\n');
	}
}
