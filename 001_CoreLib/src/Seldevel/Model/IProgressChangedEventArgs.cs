/*
 * Carries progress as a float percentage with a status message.
 */
using System;
using Remoting;

namespace Seldevel.Model
{
	[Contract(1)]
	public interface IProgressChangedEventArgs
	{
		[Member(1)]
		float ProgressPercent { get; set; }

		[Member(2)]
		String StatusMessage { get; set; }
	}
}
