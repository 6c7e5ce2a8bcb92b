/*
 * Pairs an IComment with the CommentAction applied to it.
 */
using Remoting;
using Seldevel.Model;

namespace Seldevel.Controller;

[Contract(1)]
public interface ICommentChangeArgs
{
    [Member(1)]
    IComment Comment { get; set; }

    [Member(2)]
    Seldevel.Model.CommentAction Action { get; set; }
}
