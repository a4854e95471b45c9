namespace Gallerel.Plugin.SearchField.Formula.FormulaParser;

/// <summary>
/// The kind of token is defined by a code. More information can be found on the GraphQL spec: https://spec.graphql.org/October2021/#sec-Punctuators.
/// </summary>
public enum TokenKind
{
    /// <summary>
    /// Code values leave gaps, so code should compare against the names, never count on the values
    /// being in sequence.
    /// </summary>
    EOF = 1,
    PAREN_L = 4,
    PAREN_R = 5,
    COMMA = 6,
    BRACKET_L = 10,
    BRACKET_R = 11,
    NAME = 15,
    INT = 16,
    FLOAT = 17,
    STRING = 18,
    UNKNOWN = 20
}
