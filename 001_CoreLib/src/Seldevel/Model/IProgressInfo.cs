/*
 * Tracks an operation's progress: raises ProgressChanged, exposes contract and loader IDs, and can
 * be cancelled.
 */
using System;
using Remoting;
using Seldevel.ExceptionManagement;

namespace Seldevel.Model
{
	[Contract(1)]
	public interface IProgressInfo
	{
		event CoreLib.CommandSettings ProgressChanged;
		[Member(1)]
		String ContractID { get; set; }

	    string LoaderID { get; }

		void Cancel();
	}
}
