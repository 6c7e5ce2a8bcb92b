/*
 * Defines an XML syntax language whose lexer hands the text inside script tags to a JavaScript
 * lexer. The constructor takes the inherited lexer and creates a JavaScript language to get its
 * lexer. It makes sure a shared highlighting style is registered. It then adds a lexical state to
 * the XML lexer that opens and closes on two regular-expression groups and moves into the
 * JavaScript lexer's default state.
 */
using CoreLib;
using ActiproSoftware.Text.Languages.Xml.Implementation;
using ActiproSoftware.Text.Lexing.Implementation;
using ActiproSoftware.Text.Languages.JavaScript.Implementation;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using System.Windows.Media;

namespace IxdaRex
{
    class StreamType : XmlSyntaxLanguage
    {
        public StreamType()
            : base()
        {


            // The pattern-based lexer is combined with the main lexer for lexical nesting.
            DynamicLexer mergeLexer = this.GetLexer() as DynamicLexer;
            var jsLanguage = new JavaScriptSyntaxLanguage();
            // Both as-casts assume a DynamicLexer. Otherwise the null lexer throws at the change
            // batch or when DefaultLexicalState is read.
            DynamicLexer jsLexer = jsLanguage.GetLexer() as DynamicLexer;

            // Highlighting style
            var jsClassificationType = ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting.AmbientHighlightingStyleRegistry.Instance[MemoryConverter.PublishGroup(42632)];
            // The style registry is shared, so the type is registered only when it is absent, and
            // later constructions reuse it. The style is black text on ARGB(255, 255, 238, 98).
            if (jsClassificationType == null)
            {
                jsClassificationType = new ClassificationType(MemoryConverter.PublishGroup(42632), MemoryConverter.PublishGroup(42665));
                var result = ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting.AmbientHighlightingStyleRegistry.Instance.Register(jsClassificationType,
                    new ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting.Implementation.HighlightingStyle(Brushes.Black, new SolidColorBrush(Color.FromArgb(255, 255, 238, 98))));
            }

            // Lexical state for script tags
            using (mergeLexer.CreateChangeBatch())
            {
                var scriptLexicalState = new DynamicLexicalState(0, MemoryConverter.PublishGroup(42702));
                scriptLexicalState.DefaultTokenKey = MemoryConverter.PublishGroup(42727);
                mergeLexer.LexicalStates.Add(scriptLexicalState);
                // Inserting at index 0 makes the XML default state try this child before its other
                // children.
                mergeLexer.DefaultLexicalState.ChildLexicalStates.Insert(0, scriptLexicalState);

                DynamicLexicalScope lexicalScope = new DynamicLexicalScope();
                scriptLexicalState.LexicalScopes.Add(lexicalScope);

                // Start and end matches are classified with jsClassificationType, so the
                // delimiters take the registered style rather than JavaScript colouring.
                lexicalScope.StartLexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.RegularExpression, MemoryConverter.PublishGroup(42760), jsClassificationType);
                lexicalScope.StartLexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(MemoryConverter.PublishGroup(42813)));

                lexicalScope.EndLexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.RegularExpression, MemoryConverter.PublishGroup(42818), jsClassificationType);
                lexicalScope.EndLexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern(MemoryConverter.PublishGroup(42867)));

                // Text between the start and end matches is lexed from the JavaScript lexer's
                // default state.
                scriptLexicalState.Transition = new LexicalStateTransition(jsLanguage, jsLexer.DefaultLexicalState, ToolbarTableSymbolDictionary.colorInstance);
            }
        }
    }
}
