/*
 * Evaluates a parsed formula tree over one event and returns the distinct strings it yields.
 * Evaluate dispatches on each AST node: scalars, the body, field values, context properties, or
 * named operations. Operations evaluate a source parameter recursively and transform each of its
 * values while carrying that value's occurrence count. Extract joins the results of the top-level
 * definitions through ConcatResult and keeps only the keys. The body stream is rewound before and
 * after every read, so several definitions can each read it whole.
 */
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Plugin.SearchField.Formula.Extractor.Helper;
using Gallerel.Plugin.SearchField.Formula.FormulaParser.AST;
using Gallerel.Plugin.SearchField.Formula.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Gallerel.Plugin.SearchField.Formula.Extractor;

/// <summary>
/// Evaluates a parsed formula over one event: its body, context properties and the field values
/// already extracted. The formula's definitions are concatenated, every value of one with every
/// value of the next.
/// </summary>
public class Extractor
{
    /// <summary>
    /// Every regex call in this class uses this limit. A match that runs past 30 seconds throws
    /// RegexMatchTimeoutException instead of blocking.
    /// </summary>
    private static readonly TimeSpan RegExTimeout = TimeSpan.FromSeconds(30);

    private readonly Stream _bodyStream;
    private readonly IDictionary<string, string> _contextProperties;
    private readonly IDictionary<string, object> _fieldValues;
    private readonly ConnectionStringsSettingsModel _connectionStrings;

    /// <summary>
    /// Registering the code-pages provider once lets Encoding.GetEncoding accept names such as
    /// windows-1252 in ConvertEncoding and the Base64 operations. Without it, .NET Core knows only
    /// a few built-in encodings.
    /// </summary>
    static Extractor()
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }

    public Extractor(Stream bodyStream, IDictionary<string, string> contextProperties, IDictionary<string, object> fieldValues, ConnectionStringsSettingsModel connectionStrings)
    {
        _bodyStream = bodyStream;
        // Null dictionaries are replaced by empty ones, so later lookups need no null checks.
        _contextProperties = contextProperties ?? new Dictionary<string, string>();
        _fieldValues = fieldValues ?? new Dictionary<string, object>();
        _connectionStrings = connectionStrings;
    }

    public HashSet<string> Extract(FormulaExpression tree)
    {
        // The values of each definition are combined with everything accumulated so far. Only the
        // keys are passed on, so occurrence counts do not survive this step.
        var result = new ConcatResult();
        foreach (var definition in tree.Definitions)
            result.ConcatForAll(Evaluate(definition).Values.Keys.ToList());

        return result.GetExtractedValues().Values.Keys.ToHashSet();
    }

    /// <summary>
    /// Reads a number written with a point as decimal separator, e.g. " 12.5 ".
    /// </summary>
    public static bool ExtractDecimal(string value, out decimal result)
    {
        // NumberStyles.Float allows surrounding whitespace, a sign, a point and an exponent, but
        // not thousands separators. A null value fails and leaves result at 0.
        return decimal.TryParse(value?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
    }

    private ExtractedValues Evaluate(ASTNode node)
    {
        switch (node)
        {
            case FormulaScalarValue scalar:
                return new ExtractedValues().AddIfNotEmpty(scalar.Value);
            case FormulaBodyDefinition:
                return new ExtractedValues().AddIfNotEmpty(ReadBody());
            case FormulaFieldDefinition field:
                // A field with no parameter has no name, so FieldValues returns an empty result.
                return FieldValues(field.Parameters.Count > 0 ? Text(field.Parameters[0]) : null);
            case FormulaContextDefinition context:
                return ContextValues(context);
            case FormulaOperationDefinition operation:
                return Operation(operation);
            default:
                throw new ArgumentException($"Unexpected {node.Kind} in the formula.");
        }
    }

    private ExtractedValues Operation(FormulaOperationDefinition operation)
    {
        var name = operation.Name.Value;
        // An unknown operation name aborts the whole extraction.
        if (!Keywords.OperationDefinitions().TryGetValue(name, out var keyword))
            throw new ArgumentException($"Unknown operation '{name}'.");

        var parameters = operation.Parameters;
        // Most operations take their source as the last parameter and their settings before it.
        // With a single parameter, last and parameters[0] are the same node.
        var last = parameters[^1];
        switch (keyword.Type)
        {
            case FormulaOperationType.XPath:
                // Merge multiplies each XPath hit count by the source value's count. For example,
                // a value seen 2 times whose path matches 3 nodes adds 6.
                return Each(last, (v, r, n) => Merge(r, XPathHelper.ReaderExtractValuesFromStream(Text(parameters[0]), v, false), n));
            case FormulaOperationType.XPath2:
                return Each(last, (v, r, n) => Merge(r, XPathHelper.ExtractValuesFromStream(Text(parameters[0]), v), n));
            case FormulaOperationType.JsonPath:
                return Each(last, (v, r, n) =>
                {
                    foreach (var token in JToken.Parse(v).SelectTokens(Text(parameters[0])))
                        r.AddIfNotEmpty(token is JValue value ? Convert.ToString(value.Value, CultureInfo.InvariantCulture) : token.ToString(Formatting.None), n);
                });
            case FormulaOperationType.JsonPathKey:
                return Each(last, (v, r, n) =>
                {
                    foreach (var token in JToken.Parse(v).SelectTokens(Text(parameters[0])))
                        foreach (var key in token is JObject obj ? obj.Properties().Select(p => p.Name) : [(token.Parent as JProperty)?.Name])
                            r.AddIfNotEmpty(key, n);
                });
            case FormulaOperationType.RegEx:
                return Each(last, (v, r, n) =>
                {
                    // Each match adds the source value's count again. For example, "a1b1" with
                    // pattern \d gives "1" counted 2 for a value seen once.
                    foreach (Match match in Regex.Matches(v, Text(parameters[0]), RegexOptions.None, RegExTimeout))
                        r.AddIfNotEmpty(match.Value, n);
                });
            case FormulaOperationType.RegExGroup:
                return Each(last, (v, r, n) =>
                {
                    // The second parameter lists group names or numbers, such as "year, month",
                    // split on commas and trimmed. A group that did not match has an empty Value
                    // and is skipped.
                    var groups = Text(parameters[1]).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                    foreach (Match match in Regex.Matches(v, Text(parameters[0]), RegexOptions.None, RegExTimeout))
                        foreach (var group in groups)
                            r.AddIfNotEmpty(match.Groups[group].Value, n);
                });
            case FormulaOperationType.Csv:
                // The parameters are start position, start string, end position and end string,
                // then the source. int.Parse throws when a position is not a whole number.
                return Map(last, v => Csv(v, int.Parse(Text(parameters[0])), Text(parameters[1]), int.Parse(Text(parameters[2])), Text(parameters[3])));
            case FormulaOperationType.SqlLookUp:
                return SqlLookUp(parameters);
            case FormulaOperationType.Count:
                // Count and Sum collapse all values into a single invariant-culture string. Unique
                // reads an optional trailing true/false flag.
                return new ExtractedValues().AddIfNotEmpty(MathOperations.Count(Evaluate(parameters[0]), Unique(parameters)).ToString(CultureInfo.InvariantCulture));
            case FormulaOperationType.Sum:
                return new ExtractedValues().AddIfNotEmpty(MathOperations.Sum(Evaluate(parameters[0]), Unique(parameters)).ToString(CultureInfo.InvariantCulture));
            case FormulaOperationType.Length:
                return MathOperations.Length(Evaluate(parameters[0]), Unique(parameters));
            case FormulaOperationType.Min:
                return MathOperations.Min(Evaluate(parameters[0]), Unique(parameters));
            case FormulaOperationType.Max:
                return MathOperations.Max(Evaluate(parameters[0]), Unique(parameters));
            case FormulaOperationType.Average:
                return MathOperations.Avg(Evaluate(parameters[0]), Unique(parameters));
            case FormulaOperationType.Base64Encode:
                // An optional second parameter names the encoding; without one, UTF-8 is used.
                return Map(parameters[0], v => Convert.ToBase64String(GetEncoding(parameters).GetBytes(v)));
            case FormulaOperationType.Base64Decode:
                // Surrounding whitespace is trimmed before decoding. Convert.FromBase64String
                // throws FormatException on text that is not Base64.
                return Map(parameters[0], v => GetEncoding(parameters).GetString(Convert.FromBase64String(v.Trim())));
            case FormulaOperationType.ToLowerCase:
                // ToLower and ToUpper use the current culture.
                return Map(parameters[0], v => v.ToLower());
            case FormulaOperationType.ToUpperCase:
                return Map(parameters[0], v => v.ToUpper());
            case FormulaOperationType.RemoveBom:
                // TrimStart removes every leading U+FEFF, not just one.
                return Map(parameters[0], v => v.TrimStart('\uFEFF'));
            case FormulaOperationType.ConvertEncoding:
                // The text is encoded with the first encoding and its bytes are decoded with the
                // second. With default fallbacks, characters the first encoding cannot represent
                // become '?'.
                return Map(last, v => Encoding.GetEncoding(Text(parameters[1])).GetString(Encoding.GetEncoding(Text(parameters[0])).GetBytes(v)));
            case FormulaOperationType.Replace:
                return Map(last, v => v.Replace(Text(parameters[0]), Text(parameters[1])));
            case FormulaOperationType.ReplaceRegex:
                return Map(last, v => Regex.Replace(v, Text(parameters[0]), Text(parameters[1]), RegexOptions.None, RegExTimeout));
            case FormulaOperationType.Substring:
                return Map(last, v =>
                {
                    // Start is clamped to the length, and the length to what remains. For example,
                    // "abc" with (5, 2) gives "", which is then skipped, and (1, 10) gives "bc".
                    var start = Math.Min(int.Parse(Text(parameters[0])), v.Length);
                    return v.Substring(start, Math.Min(int.Parse(Text(parameters[1])), v.Length - start));
                });
            case FormulaOperationType.Concat:
                // As in Extract, every value of one parameter is joined with every value of the
                // next.
                var concat = new ConcatResult();
                foreach (var parameter in parameters)
                    concat.ConcatForAll(Evaluate(parameter).Values.Keys.ToList());
                return concat.GetExtractedValues();
            case FormulaOperationType.IsNull:
                return LogicalOperations.IsNull(Evaluate(parameters[0]), Evaluate(parameters[1]));
            default:
                // equal, notEqual, startsWith, endsWith: the literal is compared with the values of
                // every definition; a trailing true/false is the "show if not found" flag.
                var literal = parameters.OfType<FormulaScalarValue>().First(p => p.Kind != ASTNodeKind.BooleanValue).Value;
                // Every non-scalar parameter is evaluated in order. last is passed on so the
                // comparer can read the trailing flag itself.
                var compareValues = parameters.Where(p => p is not FormulaScalarValue).Select(Evaluate).ToList();
                return LogicalOperations.Evaluate(keyword.Type.Value, literal, compareValues, last);
        }
    }

    private string ReadBody()
    {
        if (_bodyStream is null)
            return null;

        // Rewinding first gives each body definition the whole body, whatever earlier reads did.
        // Rewinding after leaves it at the start for other readers. Both need a seekable stream.
        _bodyStream.Position = 0;
        // leaveOpen keeps the caller's stream open. BOM detection may switch the encoding and
        // keeps the mark out of the text.
        var body = new StreamReader(_bodyStream, Encoding.UTF8, true, 1024, true).ReadToEnd();
        _bodyStream.Position = 0;
        return body;
    }

    private ExtractedValues FieldValues(string name)
    {
        var result = new ExtractedValues();
        if (name is not null && _fieldValues.TryGetValue(name, out var value))
        {
            // A collection value yields each element and a single value yields itself. A string is
            // IEnumerable<char>, not IEnumerable<object>, so it takes the single-value branch.
            foreach (var item in value is IEnumerable<object> items ? items : value is IEnumerable<string> strings ? strings : [value])
                result.AddIfNotEmpty(Convert.ToString(item, CultureInfo.InvariantCulture));
        }

        return result;
    }

    /// <summary>
    /// context gives the values, contextKey the names, of the keys equal to the parameter or
    /// matching regex('pattern'); with no parameter, of every key.
    /// </summary>
    private ExtractedValues ContextValues(FormulaContextDefinition context)
    {
        var result = new ExtractedValues();
        // A regex operation as the first parameter filters keys by pattern, and a scalar keeps
        // keys that match it exactly and case-sensitively. Otherwise every key is used.
        var keys = context.Parameters.FirstOrDefault() switch
        {
            FormulaOperationDefinition regex => _contextProperties.Keys.Where(k => Regex.IsMatch(k, Text(regex.Parameters[0]), RegexOptions.None, RegExTimeout)),
            FormulaScalarValue key => _contextProperties.Keys.Where(k => k == key.Value),
            _ => _contextProperties.Keys
        };

        // contextKey, in any case, returns the key names. Any other definition name returns their
        // values.
        var names = string.Equals(context.Name.Value, Keywords.CONTEXTKEY, StringComparison.OrdinalIgnoreCase);
        // The keys are copied to a list before the values are read.
        foreach (var key in keys.ToList())
            result.AddIfNotEmpty(names ? key : _contextProperties[key]);

        return result;
    }

    /// <summary>
    /// sqllookup('connection string name' 'database' 'table' 'search column' 'result column' values)
    /// </summary>
    private ExtractedValues SqlLookUp(List<ASTNode> parameters)
    {
        // The first parameter names the connection string. Missing settings and unknown names both
        // throw.
        if (_connectionStrings?.ConnectionStrings is null || !_connectionStrings.ConnectionStrings.TryGetValue(Text(parameters[0]), out var connectionString))
            throw new ArgumentException($"No connection string '{Text(parameters[0])}' is set.");

        var result = new ExtractedValues();
        var lookup = new SqlServerDbLookup(connectionString);
        // All values of the sixth parameter are passed as search values. Each returned row value
        // adds one occurrence, so duplicates accumulate.
        foreach (var value in lookup.GetMatchingResults(Text(parameters[1]), Text(parameters[2]), Text(parameters[3]), Text(parameters[4]), Evaluate(parameters[5]).Values.Keys.ToList()))
            result.AddIfNotEmpty(value);

        return result;
    }

    /// <summary>
    /// The text after the startPos-th startString up to the next endPos-th endString; position 0
    /// means the start, or the end, of the value. E.g. ("a;b;c", 1, ";", 1, ";") gives "b".
    /// </summary>
    private static string Csv(string value, int startPos, string startString, int endPos, string endString)
    {
        // Tracing ("a;b;c", 1, ";", 1, ";"): IndexOf finds ";" at 1, so start = 2. end starts at
        // 2, the next ";" is at 3, and value[2..3] is "b". A missing start string returns null,
        // which callers skip.
        var start = 0;
        for (var i = 0; i < startPos; i++)
        {
            start = value.IndexOf(startString, start, StringComparison.Ordinal);
            if (start < 0)
                return null;
            start += startString.Length;
        }

        // An endPos of 0 takes everything up to the end of the value.
        var end = endPos == 0 ? value.Length : start;
        for (var i = 0; i < endPos; i++)
        {
            // The first search starts at start. Later searches begin just past the previous end
            // string, so the endPos-th occurrence is found.
            end = value.IndexOf(endString, i == 0 ? end : end + endString.Length, StringComparison.Ordinal);
            if (end < 0)
            {
                // A missing end string takes the rest of the value instead of failing.
                end = value.Length;
                break;
            }
        }

        return value[start..end];
    }

    private ExtractedValues Map(ASTNode node, Func<string, string> map)
    {
        // Each mapped value keeps the occurrence count of the value it came from.
        return Each(node, (v, r, n) => r.AddIfNotEmpty(map(v), n));
    }

    private ExtractedValues Each(ASTNode node, Action<string, ExtractedValues, int> each)
    {
        var result = new ExtractedValues();
        // Each distinct source value is passed once, together with its count.
        foreach (var pair in Evaluate(node).Values)
            each(pair.Key, result, pair.Value);

        return result;
    }

    private static void Merge(ExtractedValues result, ExtractedValues values, int occurrences)
    {
        foreach (var pair in values.Values)
            result.AddIfNotEmpty(pair.Key, pair.Value * occurrences);
    }

    private static bool? Unique(List<ASTNode> parameters)
    {
        // Only a trailing boolean literal counts, and only when there is more than one parameter.
        // Every other case gives null.
        return parameters.Count > 1 && parameters[^1] is FormulaScalarValue { Kind: ASTNodeKind.BooleanValue } flag ? flag.Value == "true" : null;
    }

    private static Encoding GetEncoding(List<ASTNode> parameters)
    {
        // A second parameter, when present, names the encoding; otherwise UTF-8 is used.
        return parameters.Count > 1 ? Encoding.GetEncoding(Text(parameters[1])) : Encoding.UTF8;
    }

    /// <summary>
    /// The cast throws InvalidCastException when a settings parameter is not a literal, so settings
    /// must be written as scalars.
    /// </summary>
    private static string Text(ASTNode node) => ((FormulaScalarValue)node).Value;
}
