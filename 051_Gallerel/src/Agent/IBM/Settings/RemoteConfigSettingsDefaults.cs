/*
 * Rewrites a settings JSON string so that the pipeline and LogAPI sections it omits show the
 * values the agent uses in their place. The text is parsed into a mutable node tree and the
 * Settings object is located, then AddMissing fills each target section. The tree is serialized
 * again only if something was added, and a parse failure or a missing Settings object returns the
 * input as given.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Agent.IBM.Settings;

/// <summary>
/// Computes the "effective" value of remote settings so the App Settings row can show the value the agent
/// actually runs with, instead of leaving a field blank when a config section (or a property inside it) is
/// absent. Absent config sections resolve to their model class property initializers, except the channel capacity
/// of an absent pipeline section, which uses <see cref="AbsentSectionChannelCapacity"/>.
/// </summary>
public static class RemoteConfigSettingsDefaults
{
    /// <summary>
    /// Channel capacity shown for an ABSENT pipeline configuration section.
    /// </summary>
    public const int AbsentSectionChannelCapacity = 2000;

    /// <summary>
    /// Case-insensitive lookup lets keys such as "settings" or "logging" match the names used
    /// below.
    /// </summary>
    private static readonly JsonNodeOptions NodeOptions = new() { PropertyNameCaseInsensitive = true };
    /// <summary>
    /// Accepts hand-edited JSON that has comments and trailing commas, rather than falling back to
    /// the unchanged text.
    /// </summary>
    private static readonly JsonDocumentOptions DocumentOptions = new() { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
    private static readonly JsonSerializerOptions WriteOptions = new() { WriteIndented = true };

    /// <summary>
    /// Adds the effective values Logging:LogPipelinesConfiguration (+ChannelCapacity fallback), Logging:LogApi and
    /// Monitoring:MonitorPipelinesConfiguration when a section or one of its properties is missing. Existing values
    /// are left untouched; if nothing had to be added the original string is returned unchanged.
    /// </summary>
    public static string AddEffectiveDefaults(string settingsJson)
    {
        JsonObject? root;
        try
        {
            // A valid document whose root is an array or a primitive becomes null here, and the
            // next check returns it unchanged.
            root = JsonNode.Parse(settingsJson, NodeOptions, DocumentOptions) as JsonObject;
        }
        catch (JsonException)
        {
            return settingsJson; // Malformed settings: leave the JSON untouched.
        }

        if (root?["Settings"] is not JsonObject settingsSection)
        {
            return settingsJson;
        }

        bool changed = false;
        LogPipelinesConfiguration pipelinesDefaults = new();

        // A missing or non-object Logging value is replaced with an empty object. AddMissing then
        // fills that object, so changed becomes true.
        if (settingsSection["Logging"] is not JsonObject loggingSection)
        {
            loggingSection = new JsonObject();
            settingsSection["Logging"] = loggingSection;
        }

        // Only ChannelCapacity depends on the case. With no LogPipelinesConfiguration section it
        // is written as 2000, while a present section that lacks it gets the model initializer.
        changed |= AddMissing(loggingSection, "LogPipelinesConfiguration",
            ("MaxBatchSize", pipelinesDefaults.MaxBatchSize, pipelinesDefaults.MaxBatchSize),
            ("LogDataProcessingConsumers", pipelinesDefaults.LogDataProcessingConsumers, pipelinesDefaults.LogDataProcessingConsumers),
            ("ChannelCapacity", AbsentSectionChannelCapacity, pipelinesDefaults.ChannelCapacity));

        LogApiConfig logApiDefaults = new();
        changed |= AddMissing(loggingSection, "LogApi",
            ("TimeoutSeconds", logApiDefaults.TimeoutSeconds, logApiDefaults.TimeoutSeconds));

        // Unlike Logging, a missing Monitoring section is not created, so no monitoring defaults
        // appear for it.
        if (settingsSection["Monitoring"] is JsonObject monitoringSection)
        {
            changed |= AddMissing(monitoringSection, "MonitorPipelinesConfiguration",
                ("ChannelCapacity", AbsentSectionChannelCapacity, new MonitorPipelinesConfiguration().ChannelCapacity));
        }

        return changed ? root!.ToJsonString(WriteOptions) : settingsJson;
    }

    /// <summary>
    /// Ensures <paramref name="sectionName"/> exists under <paramref name="parent"/> with every listed property present.
    /// When the section is entirely absent it is added with the listed standalone values. When the section exists, only
    /// properties that are missing/null are filled (using the ForMissingSection value), so existing values are never replaced.
    /// </summary>
    /// <returns>True when the JSON was changed.</returns>
    private static bool AddMissing(JsonObject parent, string sectionName, params (string Name, int StandaloneValue, int ForMissingSection)[] properties)
    {
        // A missing key, a JSON null and a non-object value all reach this branch, and each is
        // replaced by a new object that holds every standalone value.
        if (parent[sectionName] is not JsonObject section)
        {
            section = new JsonObject();
            foreach ((string name, int standaloneValue, _) in properties)
            {
                section[name] = standaloneValue;
            }

            parent[sectionName] = section;
            return true;
        }

        bool changed = false;
        foreach ((string name, _, int forMissingSection) in properties)
        {
            // The indexer returns null both for an absent key and for an explicit JSON null, so
            // both get filled. Values of any other type are kept, even when they are out of range.
            if (section[name] is null)
            {
                section[name] = forMissingSection;
                changed = true;
            }
        }

        return changed;
    }
}
