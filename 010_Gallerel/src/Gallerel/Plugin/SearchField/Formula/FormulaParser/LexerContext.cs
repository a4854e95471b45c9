/*
 * Each call reads one token from _start and keeps no state; the token's End is where a following
 * read would start. After skipping separators, the first character picks the kind. Names and ints
 * use the optional cache, or else a slice of the body.
 */
using Gallerel.Plugin.SearchField.Formula.FormulaParser.Cache;
using Gallerel.Plugin.SearchField.Formula.FormulaParser.Exceptions;

namespace Gallerel.Plugin.SearchField.Formula.FormulaParser;

/// <summary>
/// Reads one token from a start offset. Whitespace and commas between tokens are skipped, so
/// concat(field('a'), ', ') and concat(field('a') ', ') read the same. Strings are quoted with '
/// or ", and a backslash takes the next character as it is.
/// </summary>
internal readonly struct LexerContext
{
    private readonly ISource _source;
    private readonly int _start;
    private readonly ILexemeCache _cache;

    public LexerContext(ISource source, int start, ILexemeCache cache)
    {
        _source = source;
        _start = start;
        _cache = cache;
    }

    public Token GetToken()
    {
        var body = _source.Body;
        var position = _start;
        // Commas count as separators, so this method never returns a COMMA token.
        while (position < body.Length && (char.IsWhiteSpace(body[position]) || body[position] == ','))
            position++;

        if (position >= body.Length)
            return new Token(TokenKind.EOF, null, position, position);

        var start = position;
        var code = body[position];
        switch (code)
        {
            case '(':
                return new Token(TokenKind.PAREN_L, null, start, start + 1);
            case ')':
                return new Token(TokenKind.PAREN_R, null, start, start + 1);
            case '[':
                return new Token(TokenKind.BRACKET_L, null, start, start + 1);
            case ']':
                return new Token(TokenKind.BRACKET_R, null, start, start + 1);
            case '\'':
            case '"':
                var value = new System.Text.StringBuilder();
                // Only the same quote character closes the string, so "it's" reads as it's.
                while (++position < body.Length && body[position] != code)
                {
                    // A backslash appends the next character instead of itself, so 'a\'b' gives
                    // a'b. A trailing backslash is appended as is and leaves the string
                    // unterminated.
                    if (body[position] == '\\' && position + 1 < body.Length)
                        position++;
                    value.Append(body[position]);
                }

                // The text ran out before a closing quote; the error points at the opening quote.
                if (position >= body.Length)
                    throw new FormulaSyntaxErrorException("Unterminated string.", _source, start);

                return new Token(TokenKind.STRING, value.ToString(), start, position + 1);
        }

        if (char.IsLetter(code) || code == '_')
        {
            while (++position < body.Length && (char.IsLetterOrDigit(body[position]) || body[position] == '_'))
            {
            }

            return new Token(TokenKind.NAME, _cache?.GetName(body, start, position) ?? body[start..position], start, position);
        }

        // A minus starts a number only before a digit, so a lone "-" falls through to UNKNOWN.
        if (char.IsDigit(code) || (code == '-' && position + 1 < body.Length && char.IsDigit(body[position + 1])))
        {
            while (++position < body.Length && char.IsDigit(body[position]))
            {
            }

            // A fraction needs a digit after the dot: "-2.50" is FLOAT, but "3." gives INT "3" and
            // leaves the dot for the next read.
            if (position < body.Length - 1 && body[position] == '.' && char.IsDigit(body[position + 1]))
            {
                while (++position < body.Length && char.IsDigit(body[position]))
                {
                }

                return new Token(TokenKind.FLOAT, body[start..position], start, position);
            }

            return new Token(TokenKind.INT, _cache?.GetInt(body, start, position) ?? body[start..position], start, position);
        }

        // Any other character becomes a one-character UNKNOWN token rather than an error here.
        return new Token(TokenKind.UNKNOWN, code.ToString(), start, start + 1);
    }
}
