namespace IxdaRex
{
    /// <summary>
    /// The keys of the script editor's default lexer and of its white-space and new-line tokens,
    /// in their plainest form: each key is its own name.
    /// </summary>
    internal static class DefaultLexer
    {
        internal const string DefaultLexerKey = nameof(DefaultLexerKey);
        internal const string WhiteSpaceTokenKey = nameof(WhiteSpaceTokenKey);
        internal const string NewLineTokenKey = nameof(NewLineTokenKey);
    }
}
