namespace Gallerel.Plugin.SearchField.Formula.FormulaParser;

/// <summary>
/// A lexed token: its kind, its text (a string without its quotes) and its start and end offsets
/// in the source.
/// </summary>
public readonly struct Token
{
    public Token(TokenKind kind, string value, int start, int end)
    {
        Kind = kind;
        Value = value;
        Start = start;
        End = end;
    }

    public TokenKind Kind { get; }

    public string Value { get; }

    public int Start { get; }

    public int End { get; }

    public static string GetTokenKindDescription(TokenKind kind) => kind switch
    {
        TokenKind.EOF => "EOF",
        TokenKind.PAREN_L => "(",
        TokenKind.PAREN_R => ")",
        TokenKind.COMMA => ",",
        TokenKind.BRACKET_L => "[",
        TokenKind.BRACKET_R => "]",
        TokenKind.NAME => "Name",
        TokenKind.INT => "Int",
        TokenKind.FLOAT => "Float",
        TokenKind.STRING => "String",
        _ => "Unknown Character"
    };

    /// <summary>
    /// E.g. Name "body"; punctuation and EOF give their description only.
    /// </summary>
    public override string ToString()
    {
        return Value is null ? GetTokenKindDescription(Kind) : $"{GetTokenKindDescription(Kind)} \"{Value}\"";
    }
}
