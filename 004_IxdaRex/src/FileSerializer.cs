/*
 * Starts an executable through the shell with the runas verb, which requests elevation. It waits
 * off the calling thread for the process to exit and reports cancellation, exit code and success.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;

namespace IxdaRex;

public static class FileSerializer
{
	public static async Task<SelectionConverter> PublishGroup(string fileName, string arguments)
	{
		SelectionConverter result = new SelectionConverter();
		Process process = new Process();
		process.StartInfo = new ProcessStartInfo(fileName, arguments)
		{
			UseShellExecute = true,
			Verb = "runas"
		};
		try
		{
			if (await Task.Run(() => process.Start()))
			{
				await Task.Run(() => process.WaitForExit());
				result.ExitCode = process.ExitCode;
				result.RanSuccessfully = result.ExitCode == 0;
			}
		}
		catch (Win32Exception)
		{
			// Any Win32Exception from Start, including a declined elevation prompt, is recorded as
			// a cancellation, and ExitCode stays 0.
			result.UserCancelled = true;
		}
		return result;
	}

	public static SelectionConverter QuoteDrive(string fileName, string arguments)
	{
		// This blocks the caller until the process ends.
		Task<SelectionConverter> task = Task.Run(() => PublishGroup(fileName, arguments));
		return task.Result;
	}
}
