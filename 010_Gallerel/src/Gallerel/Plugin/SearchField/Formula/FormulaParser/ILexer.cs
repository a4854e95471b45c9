namespace Gallerel.Plugin.SearchField.Formula.FormulaParser;

/// <summary>
/// Interface for a lexer.
/// </summary>
public interface ILexer
{
    /// <summary>
    /// Processes the token.
    /// </summary>
    Token Lex(ISource source);

    /// <summary>
    /// Processes the token.
    /// </summary>
    Token Lex(ISource source, int start);
}
