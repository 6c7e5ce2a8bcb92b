/*
 * An exception whose message is text fetched by a fixed number when the exception is constructed.
 */
namespace Seldevel.ExceptionManagement
{
	public class UIFrozenException : System.Exception
	{
		public UIFrozenException() : base(CoreLib.ViewTree.PublishGroup(67657))
		{
		}
	}
}
