// Stand-in for the Actipro lexing and highlighting types (not served by any registry): the
// program builds its script language's lexer from these; nothing lexes or highlights with them.
using System;
using System.Collections.Generic;
using System.Windows.Media;
using ActiproSoftware.Text;

namespace ActiproSoftware.Text.Utility
{
    public struct Ordering
    {
    }
}

namespace ActiproSoftware.Text.Lexing
{
    public interface ILexer
    {
        string Key { get; }
    }

    public interface IToken
    {
        string Key { get; }
    }

    /// <summary>
    /// A token that knows the lexer that made it.
    /// </summary>
    public interface IMergableToken : IToken
    {
        ILexer Lexer { get; }
    }
}

namespace ActiproSoftware.Text.Lexing.Implementation
{
    /// <summary>
    /// A lexer built from lexical states and their patterns.
    /// </summary>
    public class DynamicLexer : ActiproSoftware.Text.Lexing.ILexer
    {
        public string Key { get; set; }

        public IList<DynamicLexicalState> LexicalStates { get; } = new List<DynamicLexicalState>();

        public DynamicLexicalState DefaultLexicalState { get; } = new DynamicLexicalState(0, "Default");

        /// <summary>
        /// A batch of changes to the lexer, applied together when it is disposed.
        /// </summary>
        public IDisposable CreateChangeBatch()
        {
            return new ChangeBatch();
        }

        private sealed class ChangeBatch : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }

    public class DynamicLexicalState
    {
        public DynamicLexicalState(int id, string key)
        {
        }

        public string DefaultTokenKey { get; set; }

        public IList<DynamicLexicalState> ChildLexicalStates { get; } = new List<DynamicLexicalState>();

        public IList<DynamicLexicalScope> LexicalScopes { get; } = new List<DynamicLexicalScope>();

        public LexicalStateTransition Transition { get; set; }
    }

    public class DynamicLexicalScope
    {
        public DynamicLexicalPatternGroup StartLexicalPatternGroup { get; set; }

        public DynamicLexicalPatternGroup EndLexicalPatternGroup { get; set; }
    }

    public enum DynamicLexicalPatternType
    {
        RegularExpression
    }

    public class DynamicLexicalPatternGroup
    {
        public DynamicLexicalPatternGroup(DynamicLexicalPatternType type, string tokenKey, IClassificationType classificationType)
        {
        }

        public IList<DynamicLexicalPattern> Patterns { get; } = new List<DynamicLexicalPattern>();
    }

    public class DynamicLexicalPattern
    {
        public DynamicLexicalPattern(string pattern)
        {
        }
    }

    /// <summary>
    /// Hands the text of a state over to another language's lexer.
    /// </summary>
    public class LexicalStateTransition
    {
        public LexicalStateTransition(ISyntaxLanguage language, DynamicLexicalState state, object scope)
        {
        }
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting
{
    public interface IHighlightingStyle
    {
    }

    /// <summary>
    /// The styles of the classification types, shared by all editors.
    /// </summary>
    public class AmbientHighlightingStyleRegistry
    {
        private readonly Dictionary<string, IClassificationType> types = new Dictionary<string, IClassificationType>();

        public static AmbientHighlightingStyleRegistry Instance { get; } = new AmbientHighlightingStyleRegistry();

        /// <summary>
        /// The registered type of the key; null when none is.
        /// </summary>
        public IClassificationType this[string key] => types.TryGetValue(key, out var type) ? type : null;

        public IClassificationType Register(IClassificationType type, IHighlightingStyle style)
        {
            types[type.Key] = type;
            return type;
        }
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting.Implementation
{
    public class HighlightingStyle : IHighlightingStyle
    {
        public HighlightingStyle(Brush foreground, Brush background)
        {
        }
    }
}
