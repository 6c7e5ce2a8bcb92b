/*
 * Reads and writes a machine-wide flag file under the all-users data path. Writing runs an
 * elevated program from the system directory, passing the file's folder, the flag value and the
 * file path. It shows a message when the user cancels or the exit code is nonzero. Reading returns
 * true for users who are neither administrators nor connected to the service. Otherwise it
 * compares the file's content with a fixed value, and a missing or unreadable file gives false.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;

namespace IxdaRex;

internal static class PartitionQueue
{
	private const string LaunchExecutableAlertEnabledKey = "launch_executable_alert_enabled";

	private static string SettingFilePath => Path.Combine(DataPaths.GetLocalDataPath(DataPaths.SelectionType.AllUsers), MemoryConverter.PublishGroup(40251));

	public static void QuoteDrive(bool enabled)
	{
		string settingFilePath = SettingFilePath;
		string directoryName = Path.GetDirectoryName(settingFilePath);
		// The flag is written as lowercase invariant text, either "true" or "false".
		string arguments = MemoryOptions.PublishGroup(new string[7]
		{
			MemoryConverter.PublishGroup(40314),
			directoryName,
			MemoryConverter.PublishGroup(40335),
			enabled.ToString((IFormatProvider)CultureInfo.InvariantCulture).ToLowerInvariant(),
			MemoryConverter.PublishGroup(40354),
			settingFilePath,
			MemoryConverter.PublishGroup(14178)
		});
		SelectionConverter selectionConverter = FileSerializer.QuoteDrive(Path.Combine(Environment.SystemDirectory, MemoryConverter.PublishGroup(24404)), arguments);
		if (selectionConverter.UserCancelled)
		{
			MessageBox.Show(MemoryConverter.PublishGroup(40363));
			// Returning here avoids also reporting the zero exit code left by a cancelled run.
			return;
		}

		if (selectionConverter.ExitCode != 0)
		{
			MessageBox.Show(string.Format(MemoryConverter.PublishGroup(40444), selectionConverter.ExitCode));
		}
	}

	public static bool NavigateControl()
	{
		try
		{
			if (!DataPaths.IsAdministrator() && !IxdaRex.WPF.MainWindow.IsServiceConnected)
			{
				return true;
			}
			try
			{
				// Read errors are swallowed by the inner catch and fall through to false.
				if (File.Exists(SettingFilePath))
				{
					using (FileStream stream = new FileStream(SettingFilePath, FileMode.Open, FileAccess.Read))
					{
						using StreamReader streamReader = new StreamReader(stream, Encoding.UTF8);
						// The content is trimmed and lowercased first, so surrounding whitespace
						// and letter case do not change the result.
						return VectorSerializer.PublishGroup(streamReader.ReadToEnd().Trim().ToLowerInvariant(), MemoryConverter.PublishGroup(40567));
					}
				}
			}
			catch
			{
			}
		}
		catch (Exception exception)
		{
			ServerInvoker.ExceptionHandler.FindAssistant(exception);
		}
		return false;
	}
}
