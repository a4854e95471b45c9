namespace Gallerel.Plugin.SearchField.RegEx.SearchFieldExpressionTypes;

using Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes;
using Gallerel.Plugin.SearchField.RegEx.Helpers;

/// <summary>
/// Extracts values from the message body using a regular expression
/// </summary>
/// <seealso cref="Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.SearchFieldContextBodyExpressionType" />
public class RegEx : SearchFieldContextBodyExpressionType
{
    /// <summary>
    /// Gets the plugin unique identifier.
    /// </summary>
    /// <value>
    /// The plugin unique identifier.
    /// </value>
    public override Guid PluginGUID
    {
        get
        {
            return Guid.Parse("{F6D85F90-DE40-4CC4-B51E-8FA0ED74764C}");
        }
    }

    /// <summary>
    /// Gets the name of the plugin.
    /// </summary>
    /// <value>
    /// The name of the plugin.
    /// </value>
    public override string Name
    {
        get
        {
            return "RegEx";
        }
    }

    // Short description of what the plugin does
    public override string Description
    {
        get
        {
            return "Extracts a value from a message using a regular expression. This default extractor loads the entire message into RAM so make sure to apply this extraction method on smaller messages only";
        }
    }

    public override string WebSite => "https://www.product-site.example/";

    // No schema for plugin
    public override string SettingsSchema => null;

    // Version
    public override string Version
    {
        get
        {
            return BaseHelper.Version;
        }
    }

    /// <summary>
    /// Parses the value from the message.
    /// </summary>
    /// <param name="expression">The expression.</param>
    /// <param name="bodyStream">Binary message stream</param>
    /// <param name="contextProperties">The context properties.</param>
    /// <returns>The matching values.</returns>
    /// <exception cref="System.ArgumentException">
    /// Expression is empty!
    /// or
    /// Message data is null!
    /// </exception>
    public override HashSet<string> ExtractValuesFromEvent(string expression, IDictionary<string, string> contextProperties, Stream bodyStream)
    {
        if (string.IsNullOrEmpty(expression))
        {
            throw new ArgumentException("Expression is empty!");
        }

        if (bodyStream is null)
        {
            throw new ArgumentException("Message data is null!");
        }

        var matchingValues = new HashSet<string>();

        // The stream may already have been read by the caller, so it is rewound first; this needs
        // a seekable stream, or it throws.
        bodyStream.Position = 0;

        try
        {
            // The whole body is read into memory with the reader's default encoding detection. The
            // reader is not disposed, so the caller's stream stays open.
            var bodyAsString = new StreamReader(bodyStream).ReadToEnd();

            // The options and timeout are shared through BaseHelper; a match that runs past the
            // timeout throws RegexMatchTimeoutException to the caller.
            foreach (System.Text.RegularExpressions.Match match in System.Text.RegularExpressions.Regex.Matches(bodyAsString, expression, BaseHelper.REGEX_OPTIONS, TimeSpan.FromSeconds(BaseHelper.REGEX_TIMEOUT)))
            {
                // Match.Captures of a whole match holds only the full match text, not the group
                // values.
                foreach (System.Text.RegularExpressions.Capture capture in match.Captures)
                {
                    if (capture.Length > 0)
                    {
                        // Values are trimmed before being added to the set, so ones that differ
                        // only by surrounding whitespace collapse into one entry.
                        matchingValues.Add(capture.Value.Trim());
                    }
                }
            }
        }
        catch (Exception)
        {
            throw;
        }
        return matchingValues;
    }

    public override string UpdateExpression(string expression)
    {
        // No changes needed, return unchanged
        return expression;
    }
}
