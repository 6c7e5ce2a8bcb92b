/*
 * Describes a comment: its text and date, with an int DbID and a separate long CommentID.
 */
using System;
using Remoting;

namespace Seldevel.Model
{
	[Contract(1)]
	public interface IComment
	{
		[Member(1)]
		Int32 DbID { get; set; }

		[Member(2)]
		DateTime Date { get; set; }

		[Member(3)]
		string Contents { get; set; }

		[Member(4)]
		long CommentID { get; set; }
	}
}
