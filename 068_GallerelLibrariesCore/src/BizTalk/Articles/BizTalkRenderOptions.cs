/*
 * Defines the stored definition of one documented integration and its JSON round trip. From walks
 * the selected route ids through the route index and copies each found route into a route entry.
 * It also gathers the artifacts each route touches (subscriber, group members, existing receive
 * ports and their locations) into a dictionary that keeps the first entry per kind, application
 * and name. Serialize and Parse share one set of web-default JSON options that omit nulls. Parse
 * rejects blank, malformed or newer-schema text and restores lists that come back null, and
 * Touches then queries the stored artifact list by kind and name.
 */
using Gallerel.Libraries.Core.BizTalk.Articles.Rendering;
using Gallerel.Libraries.Core.BizTalk.Articles.Routing;

namespace Gallerel.Libraries.Core.BizTalk.Articles;

/// <summary>
/// The generation definition of an integration: the routes a selection
/// defines, the artifacts they touch, the rendering options and the
/// application-to-system mappings, serialized as a single JSON article.
/// </summary>
public sealed class BizTalkIntegrationGenerationDefinition
{
    /// <summary>
    /// Bumped on any breaking change to the article.
    /// </summary>
    public const int CurrentSchemaVersion = 1;

    /// <summary>
    /// New definitions default to the current version, and Parse accepts stored articles whose
    /// version is this one or lower.
    /// </summary>
    public int SchemaVersion { get; set; } = CurrentSchemaVersion;
    public string? EnvironmentKey { get; set; }
    public string? Title { get; set; }

    /// <summary>The consumer's external integration identity.</summary>
    public string? IntegrationKey { get; set; }

    /// <summary>The template the key was minted from, if any.</summary>
    public string? IntegrationKeyPattern { get; set; }

    /// <summary>Rendering options.</summary>
    public BizTalkRenderOptions Options { get; set; } = new();

    /// <summary>Sensitive findings carried with the definition.</summary>
    public List<BizTalkSensitiveFindingAtSource>? SensitiveFindings { get; set; }

    public List<BizTalkGenerationRouteDefinition> Routes { get; set; } = new();

    /// <summary>Selected ids this model has no route for.</summary>
    public List<string> UnknownRouteIds { get; set; } = new();

    /// <summary>
    /// The flat artifact list the definition selects — informational;
    /// deduplicated over all routes.
    /// </summary>
    public List<BizTalkGenerationArtifactReference> Artifacts { get; set; } = new();

    /// <summary>
    /// Each application with the system it is linked to; unlinked applications
    /// have no entry.
    /// </summary>
    public List<BizTalkApplicationSystemMapping> Systems { get; set; } = new();

    /// <summary>Ids of the routes the selection defines, in selection order.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public IEnumerable<string> RouteIds => Routes.Select(r => r.Id);

    /// <summary>
    /// Builds the generation definition from a model, a route index, and the
    /// consumer's selection: routes the model does not know are dropped, and
    /// the flat artifact list is deduplicated (first entry wins) and sorted.
    /// </summary>
    /// <param name="systems">
    /// The application-to-system mappings of the selected applications. Optional.
    /// </param>
    public static BizTalkIntegrationGenerationDefinition From(
        BizTalkEnvironmentModel model,
        BizTalkRouteIndex routes,
        BizTalkIntegrationSelection selection,
        string? integrationKeyPattern,
        IEnumerable<string> unknownRouteIds,
        BizTalkRenderOptions? options = null,
        IEnumerable<BizTalkApplicationSystemMapping>? systems = null)
    {
        ArgumentNullException.ThrowIfNull(model);
        ArgumentNullException.ThrowIfNull(routes);
        ArgumentNullException.ThrowIfNull(selection);

        // A blank or whitespace-only key pattern is stored as null, so it is left out of the JSON,
        // which skips nulls on write.
        var definition = new BizTalkIntegrationGenerationDefinition
        {
            EnvironmentKey = model.EnvironmentKey,
            Title = selection.Title,
            IntegrationKey = selection.IntegrationKey,
            IntegrationKeyPattern = string.IsNullOrWhiteSpace(integrationKeyPattern) ? null : integrationKeyPattern,
            Options = options ?? new BizTalkRenderOptions()
        };
        // A null sequence counts as empty and blank ids are dropped; other ids are kept as given,
        // duplicates included.
        definition.UnknownRouteIds.AddRange((unknownRouteIds ?? Enumerable.Empty<string>()).Where(id => !string.IsNullOrWhiteSpace(id)));
        // Mappings with no application name or with a SystemId of zero or less are dropped. The
        // rest are copied into new objects, so later changes to the caller's instances do not
        // reach the definition, and then sorted ordinally by application name.
        definition.Systems.AddRange(
            (systems ?? Enumerable.Empty<BizTalkApplicationSystemMapping>())
            .Where(s => s is not null && !string.IsNullOrWhiteSpace(s.ApplicationName) && s.SystemId > 0)
            .Select(s => new BizTalkApplicationSystemMapping { ApplicationName = s.ApplicationName, SystemId = s.SystemId })
            .OrderBy(s => s.ApplicationName, StringComparer.Ordinal));

        // Case-insensitive keys make "sp:Sales:Out" and "SP:sales:out" one artifact, and TryAdd
        // keeps the spelling of whichever came first.
        var artifacts = new Dictionary<string, BizTalkGenerationArtifactReference>(StringComparer.OrdinalIgnoreCase);

        // A null or empty name adds nothing. The key joins kind, application and name with colons:
        // kind "sp", application "Sales" and name "Out" give "sp:Sales:Out", and a null
        // application gives "sp::Out".
        void AddArtifact(string kind, string? name, string? application)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            artifacts.TryAdd(kind + ":" + application + ":" + name,
                new BizTalkGenerationArtifactReference { Kind = kind, Name = name, ApplicationName = application });
        }

        // Routes follow selection order. Ids the index cannot find are skipped here and are not
        // added to UnknownRouteIds, which comes only from the caller.
        foreach (var id in selection.RouteIds)
        {
            var route = routes.Find(id);
            if (route is null)
            {
                continue;
            }

            var entry = new BizTalkGenerationRouteDefinition
            {
                Id = route.Id,
                SubscriberKind = route.SubscriberKind.ToString(),
                SubscriberName = route.SubscriberName,
                SubscriberFullName = route.SubscriberFullName,
                SubscriberApplicationName = route.SubscriberApplicationName,
                FilterText = route.FilterText
            };
            // Only sources marked as existing are listed, in the route's own order.
            entry.SourceReceivePortNames.AddRange(route.Sources.Where(s => s.Exists).Select(s => s.ReceivePortName));
            definition.Routes.Add(entry);

            switch (route.SubscriberKind)
            {
                case BizTalkRouteSubscriberKind.SendPort:
                    AddArtifact(BizTalkGenerationArtifactReference.SendPort, route.SubscriberName, route.SubscriberApplicationName);
                    break;

                case BizTalkRouteSubscriberKind.SendPortGroup:
                    AddArtifact(BizTalkGenerationArtifactReference.SendPortGroup, route.SubscriberName, route.SubscriberApplicationName);
                    // The group record is found by name alone, case-insensitively; when none
                    // exists, no member ports are added.
                    var group = model.SendPortGroups.FirstOrDefault(g => string.Equals(g.Name, route.SubscriberName, StringComparison.OrdinalIgnoreCase));
                    foreach (var member in group?.SendPortNames ?? System.Linq.Enumerable.Empty<string>())
                    {
                        // When the model has the member port as its own record,
                        // credit the application where it really lives.
                        var memberModel = model.SendPorts.FirstOrDefault(p => string.Equals(p.Name, member, StringComparison.OrdinalIgnoreCase));
                        // A member without its own send-port record falls back to the group's
                        // application.
                        AddArtifact(BizTalkGenerationArtifactReference.SendPort, member, memberModel?.ApplicationName ?? route.SubscriberApplicationName);
                    }
                    break;

                case BizTalkRouteSubscriberKind.Orchestration:
                    AddArtifact(BizTalkGenerationArtifactReference.Orchestration, route.SubscriberName, route.SubscriberApplicationName);
                    break;
            }

            foreach (var source in route.Sources.Where(s => s.Exists))
            {
                AddArtifact(BizTalkGenerationArtifactReference.ReceivePort, source.ReceivePortName, source.ApplicationName);
                // Locations come from the first receive-port record with the same name, and each
                // one is credited to the source's application rather than to the port record's.
                var receivePort = model.ReceivePorts.FirstOrDefault(p => string.Equals(p.Name, source.ReceivePortName, StringComparison.OrdinalIgnoreCase));
                foreach (var location in receivePort?.Locations ?? new List<BizTalkReceiveLocationModel>())
                {
                    AddArtifact(BizTalkGenerationArtifactReference.ReceiveLocation, location.Name, source.ApplicationName);
                }
            }
        }

        // Ordinal sorting by kind, then name, then application gives an order that does not depend
        // on selection order.
        definition.Artifacts.AddRange(artifacts.Values
            .OrderBy(a => a.Kind, StringComparer.Ordinal)
            .ThenBy(a => a.Name, StringComparer.Ordinal)
            .ThenBy(a => a.ApplicationName, StringComparer.Ordinal));
        return definition;
    }

    /// <summary>
    /// Web defaults give camel-case names and case-insensitive reading; one instance serves both
    /// writing and reading, so the two sides agree.
    /// </summary>
    private static readonly System.Text.Json.JsonSerializerOptions JsonOptions = new(System.Text.Json.JsonSerializerDefaults.Web)
    {
        WriteIndented = false,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
    };

    /// <summary>Serializes the definition as the stored <b>generation article</b>.</summary>
    public string Serialize() => System.Text.Json.JsonSerializer.Serialize(this, JsonOptions);

    /// <summary>Parses a stored generation article, or returns <see langword="null"/> if it is absent, unreadable or of an unsupported schema version.</summary>
    public static BizTalkIntegrationGenerationDefinition? Parse(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }
        try
        {
            // Deserialize returns null for a JSON literal null, which is rejected together with
            // schema versions newer than this code supports.
            var parsed = System.Text.Json.JsonSerializer.Deserialize<BizTalkIntegrationGenerationDefinition>(json, JsonOptions);
            if (parsed is null || parsed.SchemaVersion > CurrentSchemaVersion)
            {
                return null;
            }
            // Lists written as explicit null in the JSON are replaced by empty ones, so callers
            // can enumerate them without checks.
            parsed.Routes ??= new();
            parsed.Artifacts ??= new();
            parsed.UnknownRouteIds ??= new();
            parsed.Systems ??= new();

            return parsed;
        }
        catch (System.Text.Json.JsonException)
        {
            // Malformed JSON or type mismatches raise JsonException and become null, while other
            // exception types propagate.
            return null;
        }
    }

    /// <summary>Whether the selection references the named artifact of the given kind — case-insensitive, across applications.</summary>
    public bool Touches(string artifactKind, string artifactName) =>
        Artifacts.Any(a => string.Equals(a.Kind, artifactKind, StringComparison.OrdinalIgnoreCase)
            && string.Equals(a.Name, artifactName, StringComparison.OrdinalIgnoreCase));
}

/// <summary>
/// One resolved route of a generation definition: the subscriber, its
/// existing receive-port sources, and the route's filter text.
/// </summary>
public sealed class BizTalkGenerationRouteDefinition
{
    public string? Id { get; set; }
    /// <summary>
    /// This holds the enum value's name as text, as produced by ToString in From.
    /// </summary>
    public string? SubscriberKind { get; set; }
    public string? SubscriberName { get; set; }
    public string? SubscriberFullName { get; set; }
    public string? SubscriberApplicationName { get; set; }

    /// <summary>The existing receive-port sources, in stored order.</summary>
    public List<string> SourceReceivePortNames { get; set; } = new();

    /// <summary>The route's filter text; <see langword="null"/> when the subscriber has no filter.</summary>
    public string? FilterText { get; set; }
}

/// <summary>
/// One selected artifact in the informational flat list a generation definition
/// carries: a kind, a name and an application.
/// </summary>
public sealed class BizTalkGenerationArtifactReference
{
    /// <summary>
    /// These short codes form the first segment of the artifact keys in From, and Touches compares
    /// them case-insensitively.
    /// </summary>
    public const string ReceivePort = "rp";
    public const string ReceiveLocation = "rl";
    public const string SendPort = "sp";
    public const string SendPortGroup = "spg";
    public const string Orchestration = "orch";

    public string? Kind { get; set; }
    public string? Name { get; set; }
    public string? ApplicationName { get; set; }
}
