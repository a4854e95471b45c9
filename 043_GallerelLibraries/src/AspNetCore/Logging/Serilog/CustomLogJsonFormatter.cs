/*
 * Writes each Serilog event as one JSON object on its own line. The fields come in a fixed order:
 * UTC timestamp, level, logger, thread, rendered message, every remaining property, then exception
 * text if one is present. A missing SourceContext or ThreadId becomes the quoted string "null"
 * rather than a JSON null.
 */
using Serilog.Formatting;
using Serilog.Formatting.Json;

namespace Gallerel.Libraries.AspNetCore.Logging.Serilog;

/// <summary>
///     Custom log formatter for log json files.
/// </summary>
public class CustomLogJsonFormatter : ITextFormatter
{
    /// <summary>
    /// Structured values are written with their type tag under the "$type" key.
    /// </summary>
    private readonly JsonValueFormatter _valueFormatter;

    /// <summary>
    ///     Initializes a new instance of the <see cref="CustomLogJsonFormatter" /> class.
    /// </summary>
    public CustomLogJsonFormatter() => _valueFormatter = new JsonValueFormatter("$type");

    /// <summary>
    ///     Formats the specified log event.
    /// </summary>
    /// <param name="logEvent">The log event.</param>
    /// <param name="output">The output to format to.</param>
    public void Format(global::Serilog.Events.LogEvent logEvent, TextWriter output)
    {
        output.Write("{");
        output.Write("\"date\":\"");
        // The "o" round-trip format gives ISO 8601 in UTC with a trailing Z.
        output.Write(logEvent.Timestamp.UtcDateTime.ToString("o"));
        output.Write("\",");

        output.Write("\"level\":\"");
        output.Write(logEvent.Level);
        output.Write("\",");

        output.Write("\"logger\":");
        if (logEvent.Properties.ContainsKey("SourceContext"))
        {
            _valueFormatter.Format(logEvent.Properties["SourceContext"], output);
        }
        else
        {
            output.Write("\"null\"");
        }

        output.Write(",");

        output.Write("\"thread\":");
        if (logEvent.Properties.ContainsKey("ThreadId"))
        {
            _valueFormatter.Format(logEvent.Properties["ThreadId"], output);
        }
        else
        {
            output.Write("\"null\"");
        }

        output.Write(",");

        output.Write("\"message\":");
        JsonValueFormatter.WriteQuotedJsonString(logEvent.RenderMessage(), output);

        // Properties already written as logger and thread are skipped below, so their keys don't
        // appear twice in the object.
        foreach (var property in logEvent.Properties)
        {
            if (property.Key == "SourceContext" || property.Key == "ThreadId")
            {
                continue;
            }

            output.Write(",\"");
            output.Write(property.Key);
            output.Write("\":");
            _valueFormatter.Format(property.Value, output);
        }

        if (logEvent.Exception != null)
        {
            output.Write(",\"exception\":");
            JsonValueFormatter.WriteQuotedJsonString(logEvent.Exception.ToString(), output);
        }

        // The trailing newline makes the output newline-delimited JSON, one event per line.
        output.Write("}\n");
    }
}
