/*
 * Reads one token from a source at a given offset, zero by default, by handing the source, the
 * offset and Cache to a new LexerContext.
 */
using Gallerel.Plugin.SearchField.Formula.FormulaParser.Cache;

namespace Gallerel.Plugin.SearchField.Formula.FormulaParser
{
    public class Lexer : ILexer
    {
        public ILexemeCache Cache { get; set; }
        public Token Lex(ISource source)
        {
            return Lex(source, 0);
        }

        public Token Lex(ISource source, int start)
        {
            // Each call builds its own context, so no lexing state carries over between calls.
            var lexerContext = new LexerContext(source, start, this.Cache);
            return lexerContext.GetToken();
        }
    }
}
