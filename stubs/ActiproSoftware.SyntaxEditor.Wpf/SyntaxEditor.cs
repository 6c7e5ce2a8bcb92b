// Stand-in for the Actipro SyntaxEditor (not served by any registry): a plain text box under the
// editor's names; no highlighting, lexing or IntelliPrompt.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/syntaxeditor", "ActiproSoftware.Windows.Controls.SyntaxEditor")]

namespace ActiproSoftware.Windows.Controls.SyntaxEditor
{
    public class SyntaxEditor : TextBox
    {
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Primitives
{
    /// <summary>
    /// The find panel of an editor: a plain control.
    /// </summary>
    public class EditorSearchView : Control
    {
    }
}

namespace ActiproSoftware.Text.Utility
{
    public struct Ordering
    {
    }
}

namespace ActiproSoftware.Text.Lexing
{
    public interface IMergableToken
    {
    }
}

namespace ActiproSoftware.Text.Lexing.Implementation
{
    /// <summary>
    /// A lexer built from patterns.
    /// </summary>
    public class DynamicLexer
    {
    }
}
