/*
 * Turns a source into a FormulaExpression tree by running a ParserContext over it with the lexer
 * given at construction.
 */
using Gallerel.Plugin.SearchField.Formula.FormulaParser.AST;

namespace Gallerel.Plugin.SearchField.Formula.FormulaParser
{
    public class Parser
    {

        private readonly ILexer _lexer;

        public Parser(ILexer lexer)
        {
            this._lexer = lexer;
        }

        public FormulaExpression Parse(ISource source)
        {
            // The context is disposed whether parsing returns or throws.
            using (var parserContext = new ParserContext(source, this._lexer))
            {
                return parserContext.Parse();
            }
        }
    }
}
