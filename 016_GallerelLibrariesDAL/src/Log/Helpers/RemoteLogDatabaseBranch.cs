/*
 * Wraps a log search statement in a single EXEC of sp_executesql on a linked server and database,
 * returning the whole call as one string. Build scans the statement for @names: names matching a
 * Table become table variables declared inside the remote batch, @nnResult becomes an OUTPUT
 * argument, and every other name must get a type from TypeOf. Whole-number tables are inlined as
 * INSERT ... VALUES batches, while tables with NVARCHAR columns travel as one XML parameter that
 * AppendTextTable shreds remotely. Any unknown name, unsafe column, oversized selection or bad
 * value makes Build return null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Gallerel.Libraries.DAL.Log.Helpers;

/// <summary>
/// Builds one remote <c>sp_executesql</c> branch that promotes bulk values to table variables.
/// </summary>
public static class RemoteLogDatabaseBranch
{
    public const string ResultParameter = "@nnResult";
    /// <summary>
    /// Each INSERT ... VALUES carries at most this many row constructors, which is SQL Server's
    /// limit for one VALUES list.
    /// </summary>
    private const int RowsPerInsert = 1000;

    private static readonly Regex ParameterName = new("@[A-Za-z_][A-Za-z0-9_]*", RegexOptions.Compiled);
    private static readonly Regex FilterValueName = new("^@value([0-9]+)$", RegexOptions.Compiled);
    private static readonly Regex SafeName = new("^[A-Za-z_][A-Za-z0-9_]*$", RegexOptions.Compiled);
    /// <summary>
    /// Lookup ignores case, matching the case-insensitive name handling in Build.
    /// </summary>
    private static readonly Dictionary<string, string> KnownParameterTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        { "@logDateTimeFrom", "DATETIMEOFFSET(7)" },
        { "@logDateTimeTo", "DATETIMEOFFSET(7)" },
        { "@localInterchangeId", "UNIQUEIDENTIFIER" },
        { "@start", "INT" },
        { "@end", "INT" },
        { "@groupCountFrom", "INT" },
        { "@groupCountTo", "INT" },
        { "@nnKeyDate", "DATETIMEOFFSET(7)" },
        { "@nnKeySeq", "BIGINT" },
        { "@nnTake", "INT" }
    };

    /// <summary>
    /// Column definition for a pushed table; SqlType and Collation are written into SQL text, so
    /// Build only accepts those IsSafe allows.
    /// </summary>
    public sealed class Column
    {
        public Column(string name, string sqlType, string collation = null)
        {
            this.Name = name;
            this.SqlType = sqlType;
            this.Collation = collation;
        }
        public string Name { get; }
        public string SqlType { get; }
        public string Collation { get; }
    }

    public sealed class Table
    {
        readonly Func<IReadOnlyList<object[]>> _rows;
        IReadOnlyList<object[]> _loaded;
        /// <summary>
        /// Rows are fetched at most once; a null result from the fetch or the size check is cached
        /// as well.
        /// </summary>
        bool _isLoaded;

        /// <summary>
        /// Pushes identifiers known before a remote statement starts.
        /// </summary>
        public Table(string name, string column, string sqlType, IEnumerable<long> ids)
            : this(name, new[] { new Column(column, sqlType) }, Materialized(ids), null)
        {
        }

        /// <summary>
        /// Pushes rows that are loaded when the branch is built.
        /// </summary>
        public Table(string name, IReadOnlyList<Column> columns, Func<IReadOnlyList<object[]>> rows, int? maxRows)
        {
            this.Name = name;
            this.Columns = columns;
            this.MaxRows = maxRows;
            this._rows = rows;
        }

        public string Name { get; }
        public IReadOnlyList<Column> Columns { get; }

        /// <summary>
        /// Preserves the non-pushed query path when a selection exceeds the branch-local table limit.
        /// </summary>
        public int? MaxRows { get; }

        /// <summary>
        /// One NVARCHAR column is enough to send the whole table as XML instead of inline numbers.
        /// </summary>
        public bool HasText => this.Columns.Any(c => c.SqlType.StartsWith("NVARCHAR", StringComparison.OrdinalIgnoreCase));
        public string RowsParameter => this.Name + "Rows";
        internal IReadOnlyList<object[]> Rows()
        {
            if (!this._isLoaded)
            {
                var rows = this._rows();
                // A selection over MaxRows loads as null, which makes Build return null so the
                // caller keeps its unpushed path. With MaxRows 500, 501 rows give null and 500
                // rows pass.
                this._loaded = rows != null && this.MaxRows.HasValue && rows.Count > this.MaxRows.Value ? null : rows;
                this._isLoaded = true;
            }
            return this._loaded;
        }

        static Func<IReadOnlyList<object[]>> Materialized(IEnumerable<long> ids)
        {
            // Enumerates the ids once, when the table is constructed, not when the branch is
            // built.
            var rows = ids.Select(id => new object[] { id }).ToList();
            return () => rows;
        }
    }

    /// <summary>Generates a complete statement, or returns null when it is not a safe transformation.</summary>
    public static string Build(
        string server,
        string database,
        string statement,
        IReadOnlyList<string> filterValues,
        IEnumerable<Table> tables,
        string resultType = null,
        string resultVariable = null,
        IDictionary<string, string> textParameters = null)
    {
        var names = ParameterName.Matches(statement).Cast<Match>().Select(m => m.Value).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        // Only tables the statement mentions are loaded and declared; the others are ignored.
        var used = (tables ?? Enumerable.Empty<Table>()).Where(t => names.Contains(t.Name, StringComparer.OrdinalIgnoreCase)).ToList();
        var parameters = new List<string>();
        var arguments = new List<string>();
        foreach (var name in names)
        {
            // Table variables are declared inside the remote batch, so they are not passed as
            // parameters.
            if (used.Any(t => String.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase))) continue;
            // Without a resultVariable, @nnResult falls through to TypeOf, which has no type for
            // it, so Build returns null.
            if (resultVariable != null && String.Equals(name, ResultParameter, StringComparison.OrdinalIgnoreCase))
            {
                parameters.Add("@nnResult " + resultType + " OUTPUT");
                arguments.Add("@nnResult = " + resultVariable + " OUTPUT");
                continue;
            }
            var value = TypeOf(name, filterValues);
            // A name with no known type cannot be declared in @params, so the whole branch is
            // abandoned.
            if (value == null) return null;
            parameters.Add(name + " " + value);
            arguments.Add(name + " = " + name);
        }

        var remote = new StringBuilder();
        var textValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var table in used) {
            var rows = table.Rows();
            // Every column is checked before any SQL is written for the table.
            if (rows == null || !table.Columns.All(IsSafe)) return null;
            if (!table.HasText) {
                if (!AppendNumberTable(remote, table, rows)) return null;
                continue;
            }
            var xml = ToXml(rows);
            // The XML is handed back through textParameters, so a text table cannot be pushed
            // without that dictionary.
            if (xml == null || textParameters == null) return null;
            AppendTextTable(remote, table);
            textValues[table.RowsParameter] = xml;
            parameters.Add(table.RowsParameter + " NVARCHAR(MAX)");
            arguments.Add(table.RowsParameter + " = " + table.RowsParameter);
        }
        remote.Append(statement);
        // Text values are copied only after every table succeeded, so an early null return leaves
        // textParameters unchanged.
        foreach (var value in textValues) textParameters[value.Key] = value.Value;

        var result = new StringBuilder();
        // Quotes in the remote batch are doubled so it stays inside the N'...' literal.
        result.Append($"EXEC {Bracket(server)}.{Bracket(database)}.[sys].[sp_executesql] @stmt = N'{remote.Replace("'", "''")}'");
        // The @params list and the argument list are written only when there is at least one
        // parameter to pass.
        if (parameters.Count > 0) result.Append($", @params = N'{string.Join(", ", parameters)}', {string.Join(", ", arguments)}");
        result.Append(";\r\n");
        return result.ToString();
    }

    /// <summary>
    /// Serializes rows as XML; invalid XML leaves the whole push disabled.
    /// </summary>
    public static string ToXml(IReadOnlyList<object[]> rows)
    {
        // Each row becomes an r element whose attributes c0, c1 and so on hold the column values
        // as invariant-culture text.
        var output = new StringBuilder();
        var settings = new XmlWriterSettings {
            OmitXmlDeclaration = true,
            ConformanceLevel = ConformanceLevel.Fragment,
            CheckCharacters = true
        };
        try {
            using (var writer = XmlWriter.Create(output, settings)) {
                foreach (var row in rows) {
                    writer.WriteStartElement("r");
                    for (var i = 0; i < row.Length; i++)
                        if (row[i] != null) writer.WriteAttributeString("c" + i.ToString(CultureInfo.InvariantCulture), Convert.ToString(row[i], CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                }
            }
        }
        catch (Exception e) when (e is ArgumentException || e is XmlException || e is InvalidOperationException || e is EncoderFallbackException) { return null; }
        return output.ToString();
    }

    static string TypeOf(string name, IReadOnlyList<string> filterValues)
    {
        if (KnownParameterTypes.TryGetValue(name, out var value)) return value;
        var match = FilterValueName.Match(name);
        if (match.Success && Int32.TryParse(match.Groups[1].Value, out var number) && filterValues != null && number >= 1 && number <= filterValues.Count) {
            var filter = filterValues[number - 1];
            // The declared size follows the value's length: 4000 characters give NVARCHAR(4000)
            // and 4001 give NVARCHAR(MAX); a null value also gets NVARCHAR(4000).
            return filter == null || filter.Length <= 4000 ? "NVARCHAR(4000)" : "NVARCHAR(MAX)";
        }
        return null;
    }
    /// <summary>
    /// Allows only INT, BIGINT or NVARCHAR with one to four digits, and a collation written as a
    /// plain identifier.
    /// </summary>
    static bool IsSafe(Column column) => (column.SqlType == "INT" || column.SqlType == "BIGINT" || Regex.IsMatch(column.SqlType, @"^NVARCHAR\([0-9]{1,4}\)$")) && (column.Collation == null || SafeName.IsMatch(column.Collation));
    static bool AppendNumberTable(StringBuilder remote, Table table, IReadOnlyList<object[]> rows)
    {
        var names = String.Join(", ", table.Columns.Select(c => Bracket(c.Name)));
        remote.Append($"DECLARE {table.Name} TABLE ({String.Join(", ", table.Columns.Select(c => Bracket(c.Name) + " " + c.SqlType + " NOT NULL"))});\r\n");
        for (var offset = 0; offset < rows.Count; offset += RowsPerInsert) {
            var values = new List<string>();
            foreach (var row in rows.Skip(offset).Take(RowsPerInsert)) {
                // A row with the wrong width, or any value not a long, int, short or byte,
                // including null, stops the number table.
                if (row.Length != table.Columns.Count || !row.All(IsWholeNumber)) return false;
                values.Add("(" + String.Join(",", row.Select(value => Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture))) + ")");
            }
            // For 2500 rows this emits three INSERTs of 1000, 1000 and 500 rows; no rows give only
            // the DECLARE.
            remote.Append($"INSERT INTO {table.Name} ({names}) VALUES {String.Join(",", values)};\r\n");
        }
        return true;
    }
    static bool IsWholeNumber(object value) => value is long || value is int || value is short || value is byte;

    /// <summary>
    /// Declares a table variable and fills it from the XML rows parameter.
    /// </summary>
    internal static void AppendTextTable(StringBuilder remote, Table table)
    {
        var columns = String.Join(", ", table.Columns.Select(c => $"{Bracket(c.Name)} {c.SqlType}{(c.Collation != null ? " COLLATE " + c.Collation : String.Empty)} NULL"));
        var names = String.Join(", ", table.Columns.Select(c => Bracket(c.Name)));
        // The attribute is picked by column position, matching the c0, c1 naming that ToXml
        // writes.
        var source = String.Join(", ", table.Columns.Select((c, index) => $"[r].value('@c{index.ToString(CultureInfo.InvariantCulture)}', '{c.SqlType}')"));
        remote.Append($"DECLARE {table.Name} TABLE ({columns});\r\n");
        // The XML text arrives as the RowsParameter argument and is converted and shredded
        // remotely, one row per r element.
        remote.Append($"INSERT INTO {table.Name} ({names}) SELECT {source} FROM (SELECT CONVERT(XML, {table.RowsParameter}) AS [x]) AS [s] CROSS APPLY [s].[x].nodes('/r') AS [n]([r]);\r\n");
    }

    /// <summary>
    /// Doubles closing brackets, so a]b becomes [a]]b].
    /// </summary>
    static string Bracket(string name) => "[" + name.Replace("]", "]]") + "]";
}
