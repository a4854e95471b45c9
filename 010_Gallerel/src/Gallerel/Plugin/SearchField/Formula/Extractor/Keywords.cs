/*
 * Defines the formula keyword names and groups them into keyword lists. Sources name where data
 * comes from, such as the body or a field. Operations carry a group (extract, convert, math,
 * logical, alter) and an operation type. The lists and a case-insensitive name lookup are built on
 * first request and cached in static fields, so every later call returns the same instances. The
 * lookup is derived from the operation list, and GetAll joins sources and operations.
 */
using Gallerel.Plugin.SearchField.Formula.FormulaParser.AST;

namespace Gallerel.Plugin.SearchField.Formula.Extractor;

/// <summary>
/// Some names exist in two casings. OperationDefinitions compares ignoring case, so either spelling
/// of an operation finds the same entry.
/// </summary>
public static class Keywords
{
    public const string BODY = "body";
    public const string CONTEXT = "context";
    /// <summary>
    /// Constants with the L_ prefix hold all-lowercase forms of mixed-case names, and only the
    /// mixed-case forms go into the keyword lists. The case-insensitive lookup maps both forms to
    /// one operation, e.g. "jsonpath" and "jsonPath" both find the JsonPath keyword.
    /// </summary>
    public const string L_CONTEXTKEY = "contextkey";
    public const string CONTEXTKEY = "contextKey";
    /// <summary>
    /// Shares the text "regex" with REGEX, so a name check cannot tell them apart. "regex" is
    /// listed both as a source and as an extract operation.
    /// </summary>
    public const string CONTEXT_REGEX = "regex";
    public const string FIELD = "field";
    public const string JSONPATH = "jsonPath";
    public const string L_JSONPATH = "jsonpath";
    public const string JSONPATHKEY = "jsonPathKey";
    public const string L_JSONPATHKEY = "jsonpathkey";
    public const string REGEX = "regex";
    public const string REGEXGROUP = "regexGroup";
    public const string L_REGEXGROUP = "regexgroup";
    public const string XPATH = "xPath";
    public const string L_XPATH = "xpath";
    public const string XPATH2 = "xPath2";
    public const string L_XPATH2 = "xpath2";
    /// <summary>
    /// Has no L_ twin, but the case-insensitive lookup still matches other casings of this name.
    /// </summary>
    public const string SQLLOOKUP = "sqllookup";
    public const string CSV = "csv";
    public const string BASE64ENCODE = "base64encode";
    public const string BASE64DECODE = "base64decode";
    public const string TOUPPERCASE = "toUpperCase";
    public const string L_TOUPPERCASE = "touppercase";
    public const string TOLOWERCASE = "toLowerCase";
    public const string L_TOLOWERCASE = "tolowercase";
    public const string CONVERTENCODING = "convert";
    public const string COUNT = "count";
    public const string SUM = "sum";
    public const string LENGTH = "length";
    public const string MIN = "min";
    public const string MAX = "max";
    public const string AVG = "avg";
    public const string ENDSWITH = "endsWith";
    public const string L_ENDSWITH = "endswith";
    public const string EQUAL = "equal";
    public const string NOTEQUAL = "notEqual";
    public const string L_NOTEQUAL = "notequal";
    public const string STARTSWITH = "startsWith";
    public const string L_STARTSWITH = "startswith";
    public const string ISNULL = "isnull";
    public const string CONCAT = "concat";
    public const string REPLACE = "replace";
    public const string SUBSTRING = "substring";
    public const string REMOVEBOM = "removebom";
    public const string REPLACEREGEX = "replaceRegex";
    public const string L_REPLACEREGEX = "replaceregex";



    /// <summary>
    /// Cached source list, filled by GetAllSources on first call. Callers receive this same
    /// instance, so changes they make to it persist for later calls.
    /// </summary>
    internal static List<FormulaKeyword>? sources;

    /// <summary>
    /// Cached operation list, filled by GetAllOperations on first call and also the basis for
    /// operationDefinitions.
    /// </summary>
    internal static List<FormulaKeyword>? operations;
    /// <summary>
    /// Builds the five Source-group keywords, which have no operation type, only while sources is
    /// still null.
    /// </summary>
    public static List<FormulaKeyword> GetAllSources()
    {
        // Returns a list of all sources
        sources ??= new List<FormulaKeyword>
        {
            new FormulaKeyword(BODY, FormulaOperationTypeGroup.Source),
            new FormulaKeyword(CONTEXT, FormulaOperationTypeGroup.Source),
            new FormulaKeyword(CONTEXTKEY, FormulaOperationTypeGroup.Source),
            new FormulaKeyword(REGEX, FormulaOperationTypeGroup.Source),
            new FormulaKeyword(FIELD, FormulaOperationTypeGroup.Source)
        };
        return sources;
    }

    /// <summary>
    /// Each entry ties a name to its group and its FormulaOperationType, and csv alone sits in
    /// ExtractComplex. Names must stay distinct when case is ignored, because OperationDefinitions
    /// turns this list into a case-insensitive dictionary.
    /// </summary>
    public static List<FormulaKeyword> GetAllOperations()
    {
        // Returns a list of all operations we support
        operations ??= new List<FormulaKeyword>
        {
            new FormulaKeyword(JSONPATH, FormulaOperationTypeGroup.Extract, FormulaOperationType.JsonPath),
            new FormulaKeyword(JSONPATHKEY, FormulaOperationTypeGroup.Extract, FormulaOperationType.JsonPathKey),
            new FormulaKeyword(REGEX, FormulaOperationTypeGroup.Extract, FormulaOperationType.RegEx),
            new FormulaKeyword(REGEXGROUP, FormulaOperationTypeGroup.Extract, FormulaOperationType.RegExGroup),
            new FormulaKeyword(XPATH, FormulaOperationTypeGroup.Extract, FormulaOperationType.XPath),
            new FormulaKeyword(XPATH2, FormulaOperationTypeGroup.Extract, FormulaOperationType.XPath2),
            new FormulaKeyword(SQLLOOKUP, FormulaOperationTypeGroup.Extract, FormulaOperationType.SqlLookUp),
            new FormulaKeyword(CSV, FormulaOperationTypeGroup.ExtractComplex, FormulaOperationType.Csv),
            new FormulaKeyword(BASE64ENCODE, FormulaOperationTypeGroup.Convert, FormulaOperationType.Base64Encode),
            new FormulaKeyword(BASE64DECODE, FormulaOperationTypeGroup.Convert, FormulaOperationType.Base64Decode),
            new FormulaKeyword(TOUPPERCASE, FormulaOperationTypeGroup.Convert, FormulaOperationType.ToUpperCase),
            new FormulaKeyword(TOLOWERCASE, FormulaOperationTypeGroup.Convert, FormulaOperationType.ToLowerCase),
            new FormulaKeyword(CONVERTENCODING, FormulaOperationTypeGroup.Convert, FormulaOperationType.ConvertEncoding),
            new FormulaKeyword(COUNT, FormulaOperationTypeGroup.Math, FormulaOperationType.Count),
            new FormulaKeyword(SUM, FormulaOperationTypeGroup.Math, FormulaOperationType.Sum),
            new FormulaKeyword(LENGTH, FormulaOperationTypeGroup.Math, FormulaOperationType.Length),
            new FormulaKeyword(MIN, FormulaOperationTypeGroup.Math, FormulaOperationType.Min),
            new FormulaKeyword(MAX, FormulaOperationTypeGroup.Math, FormulaOperationType.Max),
            new FormulaKeyword(AVG, FormulaOperationTypeGroup.Math, FormulaOperationType.Average),
            new FormulaKeyword(ENDSWITH, FormulaOperationTypeGroup.Logical, FormulaOperationType.EndsWith),
            new FormulaKeyword(EQUAL, FormulaOperationTypeGroup.Logical, FormulaOperationType.Equal),
            new FormulaKeyword(NOTEQUAL, FormulaOperationTypeGroup.Logical, FormulaOperationType.NotEqual),
            new FormulaKeyword(STARTSWITH, FormulaOperationTypeGroup.Logical, FormulaOperationType.StartsWith),
            new FormulaKeyword(ISNULL, FormulaOperationTypeGroup.Logical, FormulaOperationType.IsNull),
            new FormulaKeyword(CONCAT, FormulaOperationTypeGroup.Alter, FormulaOperationType.Concat),
            new FormulaKeyword(REPLACE, FormulaOperationTypeGroup.Alter, FormulaOperationType.Replace),
            new FormulaKeyword(SUBSTRING, FormulaOperationTypeGroup.Alter, FormulaOperationType.Substring),
            new FormulaKeyword(REMOVEBOM, FormulaOperationTypeGroup.Alter, FormulaOperationType.RemoveBom),
            new FormulaKeyword(REPLACEREGEX, FormulaOperationTypeGroup.Alter, FormulaOperationType.ReplaceRegex)
        };
        return operations;
    }

    /// <summary>
    /// Name lookup built once from the operations list. ToDictionary throws ArgumentException if
    /// two keywords share a Value ignoring case, e.g. adding "JsonPath" beside "jsonPath". Entries
    /// added to the cached list after this is built do not appear in it.
    /// </summary>
    private static Dictionary<string, FormulaKeyword>? operationDefinitions;
    /// <summary>
    ///     Returns all known operation keywords in a dictionary with key as the operation name and value as the keyword
    ///     metada data
    ///      
    /// </summary>
    /// <returns>dictionary of all known operations keyword</returns>

    public static Dictionary<string, FormulaKeyword> OperationDefinitions() // Indexed by operation name
    {
        // Returns a dictionary of all known operations
        operationDefinitions ??= GetAllOperations().ToDictionary(o => o.Value, StringComparer.OrdinalIgnoreCase);
        // Returns the cached dictionary itself, so a caller that adds or removes entries changes
        // it for every later lookup.
        return operationDefinitions;
    }

    /// <summary>
    ///     Returns all known sources and operations in a single list.
    /// </summary>
    /// <returns>List of FormulaKeyword representing all available sources and operations.</returns>
    public static List<FormulaKeyword> GetAll()
    {
        // Returns a combined list of all sources and operations
        return GetAllSources().Union(GetAllOperations()).ToList();
    }
}
