/*
 * Describes one optional line-matching rule in the older settings schema, with every pattern and
 * format held as a nullable string.
 */
namespace Gallerel.Agent.LogFileParser.Settings.OldSettingsModelSchemaBeforeDevKit;

public class RegexMatch
{
    public string? LineContains { get; set; }
    public string? MatchDate { get; set; }
    public string? MatchDateGroups { get; set; }

    public string? MatchValue { get; set; }
    public string? MatchValueGroups { get; set; }

    public string? ErrorIfOnLine { get; set; }

    public string? DateTimeFormat { get; set; }
    /// <summary>
    /// The only non-string setting here, and it defaults to false.
    /// </summary>
    public bool UseAgentTimeZone { get; set; }
}
