/*
 * Formats strings into markdown fragments: escaped table cells and inline code, yes/no text,
 * invariant numbers, tables, article links and snippet includes. Properties turns pairs into
 * two-column rows for Table. Table joins cell values exactly as given, so a value needs Cell or
 * Code first to keep a pipe or line break from breaking the row.
 */
namespace Gallerel.Libraries.Core.BizTalk.Articles.Rendering;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>
/// Small helpers shared by the BizTalk markdown renderer.
/// </summary>
public static class BizTalkMarkdown
{
  /// <summary>
  /// Makes a value safe for a table cell.
  /// </summary>
  public static string Cell(string value)
  {
    // An empty or null value shows an em dash, so the cell still has a visible mark.
    if (string.IsNullOrEmpty(value))
    {
      return "—";
    }

    // A markdown table row must stay on one line, so line breaks become spaces. Pipes are escaped
    // so they cannot end the cell early.
    return value
      .Replace("\r\n", " ")
      .Replace("\n", " ")
      .Replace("\r", " ")
      .Replace("|", "\\|")
      .Trim();
  }

  /// <summary>
  /// Formats a value as inline code; empty values render as an em dash.
  /// </summary>
  public static string Code(string value)
  {
    if (string.IsNullOrEmpty(value))
    {
      return "—";
    }

    // Backticks become apostrophes so the value cannot close the code span early. Pipes are
    // escaped for use inside table cells, and line breaks become spaces so a row stays on one line.
    return "`" + value.Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ").Replace("`", "'").Replace("|", "\\|") + "`";
  }

  /// <summary>
  /// Formats "Yes" or "No".
  /// </summary>
  public static string YesNo(bool value) => value ? "Yes" : "No";

  /// <summary>
  /// Invariant culture keeps 1000 as "1000" under any thread culture, so output is the same on
  /// every machine.
  /// </summary>
  public static string Number(int value) => value.ToString(CultureInfo.InvariantCulture);

  /// <summary>
  /// Writes a markdown table; nothing is written when there are no rows.
  /// </summary>
  public static void Table(StringBuilder builder, IReadOnlyList<string> headers, IReadOnlyList<IReadOnlyList<string>> rows)
  {
    if (rows.Count == 0)
    {
      return;
    }

    // The header count sets the separator width. Rows are not checked against that width.
    builder.Append("| ").Append(string.Join(" | ", headers)).Append(" |\n");
    builder.Append('|');
    for (var index = 0; index < headers.Count; index++)
    {
      builder.Append("---|");
    }

    builder.Append('\n');
    foreach (var row in rows)
    {
      builder.Append("| ").Append(string.Join(" | ", row)).Append(" |\n");
    }
  }

  /// <summary>
  /// Writes a key/value table.
  /// </summary>
  public static void Properties(StringBuilder builder, IReadOnlyList<KeyValuePair<string, string>> properties)
  {
    var rows = new List<IReadOnlyList<string>>(properties.Count);
    foreach (var property in properties)
    {
      rows.Add(new[] { property.Key, property.Value });
    }

    Table(builder, new[] { "Property", "Value" }, rows);
  }

  /// <summary>
  /// Writes a link into the article tree ("{nda}" marks an Article root).
  /// </summary>
  public static string ArticleLink(string label, string slug) =>
    string.IsNullOrEmpty(slug) ? Cell(label) : "[" + Cell(label) + "]({nda}/" + slug + ")";

  /// <summary>
  /// Writes a snippet include.
  /// </summary>
  public static string SnippetInclude(string slug) => "{nds}/" + slug;

  /// <summary>
  /// Only trailing newlines and spaces are trimmed; leading whitespace stays.
  /// </summary>
  public static string Finish(StringBuilder builder) => builder.ToString().TrimEnd('\n', '\r', ' ');
}
