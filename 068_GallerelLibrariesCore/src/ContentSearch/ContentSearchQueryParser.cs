/*
 * Turns a user's search input into compiled regular-expression matchers and runs them over text.
 * Parse trims and caps the input, then picks a path by mode: words and phrases are split on
 * whitespace, escaped and joined with \s+, while a regex-mode pattern is compiled as typed and
 * then checked for length, validity and empty matches. Compile adds the whole-word lookarounds and
 * the case and culture options, and gives every regex the same one-second match timeout.
 * ContentTermMatcher runs the compiled regex and turns a regex timeout into
 * ContentSearchTimeoutException. ParsedContentQuery carries the per-token terms, the whole-query
 * matcher and the prefilter words.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace Gallerel.Libraries.Core.ContentSearch;

// A compiled matcher together with the term it stands for. Unquoted words are matched
// literally, a quoted phrase is one term; only regex mode passes expressions through untouched.
public sealed class ContentTermMatcher
{
    /// <summary>
    /// Built only by Compile, so it always carries MatchTimeout and every FindAll or
    /// FindReplacements call is time-bounded.
    /// </summary>
    private readonly Regex regex;

    internal ContentTermMatcher(Regex regex, string display)
    {
        this.regex = regex;
        Display = display;
    }

    // The term as shown: the typed text for a literal word or phrase, the expression source
    // for regex mode.
    public string Display { get; }

    // Every match of the term in the text, in order, zero-width matches skipped. A match
    // timeout surfaces as ContentSearchTimeoutException.
    public List<TextSpan> FindAll(string text)
    {
        var spans = new List<TextSpan>();
        if (string.IsNullOrEmpty(text))
        {
            return spans;
        }

        try
        {
            foreach (Match match in regex.Matches(text))
            {
                // A pattern can pass the empty-text check in ParseRegex and still match zero-width
                // inside text, for example \b at a word edge; such hits would be empty spans, so
                // they are dropped.
                if (match.Length > 0)
                {
                    spans.Add(new TextSpan(match.Index, match.Length));
                }
            }
        }
        catch (RegexMatchTimeoutException ex)
        {
            // Spans gathered before the timeout are not returned, because the exception leaves the
            // method.
            throw new ContentSearchTimeoutException(ContentSearchQueryParser.TimeoutMessage, ex);
        }

        return spans;
    }

    // Every match with what should replace it; when `substitute` is set the replacement is a
    // .NET substitution template that may refer to the match's groups.
    public List<(TextSpan Span, string Replacement)> FindReplacements(
        string text, string replacement, bool substitute)
    {
        var result = new List<(TextSpan Span, string Replacement)>();
        if (string.IsNullOrEmpty(text))
        {
            return result;
        }

        // A null replacement is treated as empty, so each hit is deleted instead of the call
        // failing.
        replacement ??= string.Empty;
        try
        {
            foreach (Match match in regex.Matches(text))
            {
                if (match.Length > 0)
                {
                    // With substitute set, the pattern (\w+)@ and the template "$1 at" turn "bob@"
                    // into "bob at". With substitute unset, "$1" is inserted as literal text.
                    result.Add((new TextSpan(match.Index, match.Length),
                        substitute ? match.Result(replacement) : replacement));
                }
            }
        }
        catch (RegexMatchTimeoutException ex)
        {
            throw new ContentSearchTimeoutException(ContentSearchQueryParser.TimeoutMessage, ex);
        }

        return result;
    }
}

// The matchers a query yields: one term per token, the whole query as one matcher, and the
// words a prefilter can use.
public sealed class ParsedContentQuery
{
    internal ParsedContentQuery(ContentSearchMode mode, IReadOnlyList<ContentTermMatcher> terms,
        ContentTermMatcher fullQuery, IReadOnlyList<string> prefilterWords)
    {
        Mode = mode;
        Terms = terms;
        FullQuery = fullQuery;
        PrefilterWords = prefilterWords;
    }

    public ContentSearchMode Mode { get; }

    // The per-token terms (a single token is also the FullQuery).
    public IReadOnlyList<ContentTermMatcher> Terms { get; }

    // The whole query as one matcher.
    public ContentTermMatcher FullQuery { get; }

    // The distinct words of the query, compared case-insensitively; empty in regex mode.
    public IReadOnlyList<string> PrefilterWords { get; }
}

public static class ContentSearchQueryParser
{
    // Input caps.
    public const int MaxQueryLength = 1024;

    public const int MaxPatternLength = 512;

    public const string EmptyQueryMessage = "Enter something to search for.";

    // The timeout message, surfaced via ContentSearchTimeoutException.
    public const string TimeoutMessage = "The expression took too long to run; simplify it and search again.";

    // Letters, digits and underscore count as word characters in whole-word mode.
    private const string WordCharClass = @"[\p{L}\p{Nd}_]";

    public static readonly TimeSpan MatchTimeout = TimeSpan.FromSeconds(1);

    public static ParsedContentQuery Parse(ContentSearchQuery query)
    {
        ArgumentNullException.ThrowIfNull(query);

        // Trimming comes before the length cap, so surrounding whitespace does not count toward
        // it. A regex-mode pattern also loses any leading or trailing spaces.
        var text = (query.Text ?? string.Empty).Trim();
        if (text.Length == 0)
        {
            throw new ContentSearchQueryException(EmptyQueryMessage);
        }

        if (text.Length > MaxQueryLength)
        {
            throw new ContentSearchQueryException(
                $"The search text is too long (at most {MaxQueryLength} characters).");
        }

        // Any mode other than Phrase and Regex, Words included, takes the word path.
        return query.Mode switch
        {
            ContentSearchMode.Phrase => ParsePhrase(text, query),
            ContentSearchMode.Regex => ParseRegex(text, query),
            _ => ParseWords(text, query),
        };
    }

    // Each token becomes its own literal term; the full query joins all words with
    // whitespace. A single token is its own full query.
    private static ParsedContentQuery ParseWords(string text, ContentSearchQuery query)
    {
        var tokens = Tokenize(text);
        // Non-empty text can still give no tokens: input made only of quotes, such as "", flushes
        // nothing.
        if (tokens.Count == 0)
        {
            throw new ContentSearchQueryException(EmptyQueryMessage);
        }

        // For fast "red car", the tokens are [fast] and [red, car]. The terms show "fast" and "red
        // car", the full query matches fast\s+red\s+car and displays the input with its quotes,
        // and the prefilter words are fast, red and car.
        var terms = tokens.Select(words => Literal(words, query, string.Join(' ', words))).ToList();
        // The full query is one pattern, so it only matches where all the words occur in order,
        // separated by whitespace.
        var fullQuery = terms.Count == 1 ? terms[0] : Literal(tokens.SelectMany(t => t).ToArray(), query, text);
        var prefilterWords = tokens.SelectMany(t => t).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        return new ParsedContentQuery(ContentSearchMode.Words, terms, fullQuery, prefilterWords);
    }

    // The whole text, surrounding quotes trimmed, as one literal term.
    private static ParsedContentQuery ParsePhrase(string text, ContentSearchQuery query)
    {
        // Trim strips every leading and trailing quote character. Quotes inside the text stay in
        // the words and are matched literally once escaped.
        var words = SplitWords(text.Trim('"'));
        if (words.Length == 0)
        {
            throw new ContentSearchQueryException(EmptyQueryMessage);
        }

        var term = Literal(words, query, text);
        return new ParsedContentQuery(ContentSearchMode.Phrase, new[] { term }, term,
            words.Distinct(StringComparer.OrdinalIgnoreCase).ToList());
    }

    private static ParsedContentQuery ParseRegex(string pattern, ContentSearchQuery query)
    {
        // This cap applies only in regex mode, on top of the general query cap.
        if (pattern.Length > MaxPatternLength)
        {
            throw new ContentSearchQueryException(
                $"The expression is too long (at most {MaxPatternLength} characters).");
        }

        Regex regex;
        try
        {
            // NonBacktracking is tried first for user patterns outside whole-word mode; the
            // match timeout guards the rest.
            regex = Compile(pattern, query.MatchCase, query.WholeWord, userPattern: true);
        }
        catch (ArgumentException ex)
        {
            // Regex syntax errors arrive as RegexParseException, which derives from
            // ArgumentException, so they become a query error carrying the parser's message.
            throw new ContentSearchQueryException("The expression is not valid: " + ex.Message);
        }

        bool matchesEmpty;
        try
        {
            // The test uses the compiled regex, so the whole-word wrapper is included. A timeout
            // here lets the query through, and the match timeout still bounds later searches.
            matchesEmpty = regex.IsMatch(string.Empty);
        }
        catch (RegexMatchTimeoutException)
        {
            matchesEmpty = false;
        }

        if (matchesEmpty)
        {
            throw new ContentSearchQueryException(
                "The expression matches empty text; make it require at least one character.");
        }

        // The term shows the pattern as the user wrote it, without the whole-word wrapper.
        var term = new ContentTermMatcher(regex, pattern);
        return new ParsedContentQuery(ContentSearchMode.Regex, new[] { term }, term, Array.Empty<string>());
    }

    private static ContentTermMatcher Literal(string[] words, ContentSearchQuery query, string display)
    {
        // Words are escaped and joined by \s+, so any whitespace run between them matches.
        var pattern = string.Join(@"\s+", words.Select(Regex.Escape));
        var regex = Compile(pattern, query.MatchCase, query.WholeWord, userPattern: false);
        return new ContentTermMatcher(regex, display);
    }

    // Wraps whole-word patterns in lookarounds; user patterns outside whole-word mode try the
    // NonBacktracking engine first.
    internal static Regex Compile(string pattern, bool matchCase, bool wholeWord, bool userPattern)
    {
        if (wholeWord)
        {
            // The pattern cat becomes (?<![\p{L}\p{Nd}_])(?:cat)(?![\p{L}\p{Nd}_]), which matches
            // in "a cat." but not in "cats" or "concat". The non-capturing group keeps an
            // alternation such as a|b inside the wrapper and leaves the user's group numbers
            // unchanged for substitution.
            pattern = $@"(?<!{WordCharClass})(?:{pattern})(?!{WordCharClass})";
        }

        // CultureInvariant makes case-insensitive matching independent of the current culture.
        var options = RegexOptions.CultureInvariant | (matchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
        // Whole-word patterns skip NonBacktracking, because that engine does not support the
        // lookarounds added above.
        if (userPattern && !wholeWord)
        {
            try
            {
                // The NonBacktracking constructor throws NotSupportedException for constructs it
                // lacks, such as backreferences or lookarounds in the user's own pattern.
                return new Regex(pattern, options | RegexOptions.NonBacktracking, MatchTimeout);
            }
            catch (NotSupportedException)
            {
                // Not supported by NonBacktracking: use the default engine with the same
                // timeout.
            }
        }

        return new Regex(pattern, options, MatchTimeout);
    }

    // Splits the text into tokens: whitespace outside quotes separates single words, a quoted
    // section becomes one token holding its words. The quote characters themselves are dropped.
    public static List<string[]> Tokenize(string text)
    {
        var tokens = new List<string[]>();
        var current = new StringBuilder();
        var inQuotes = false;

        foreach (var ch in text)
        {
            // A quote flushes the buffer before toggling, so text touching a quote becomes a
            // separate token: ab"cd ef" gives [ab] and then [cd, ef].
            if (ch == '"')
            {
                Flush(current, tokens, inQuotes);
                inQuotes = !inQuotes;
            }
            else if (!inQuotes && char.IsWhiteSpace(ch))
            {
                Flush(current, tokens, false);
            }
            else
            {
                current.Append(ch);
            }
        }

        // An unterminated quote still yields a phrase token.
        Flush(current, tokens, inQuotes);
        return tokens;
    }

    private static void Flush(StringBuilder current, List<string[]> tokens, bool phrase)
    {
        if (current.Length == 0)
        {
            return;
        }

        // Outside quotes, whitespace has already flushed the buffer, so it holds one word. A
        // quoted section made only of spaces splits into nothing and adds no token.
        var words = phrase ? SplitWords(current.ToString()) : new[] { current.ToString() };
        if (words.Length > 0)
        {
            tokens.Add(words);
        }

        current.Clear();
    }

    // Whitespace-separated pieces, empty pieces dropped.
    private static string[] SplitWords(string text) =>
        text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
}
