/*
 * Mutable outcome of an elevated process run. It defaults to not cancelled, exit code 0 and not
 * successful, and success is only set when the process actually started.
 */
namespace IxdaRex;

public class SelectionConverter
{
	private bool userCancelled;

	private int exitCode;

	private bool ranSuccessfully;

	public bool UserCancelled
	{
		get
		{
			return userCancelled;
		}
		set
		{
			userCancelled = value;
		}
	}

	public int ExitCode
	{
		get
		{
			return exitCode;
		}
		set
		{
			exitCode = value;
		}
	}

	public bool RanSuccessfully
	{
		get
		{
			return ranSuccessfully;
		}
		set
		{
			ranSuccessfully = value;
		}
	}
}
