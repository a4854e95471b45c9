/*
 * Links BizTalk diagram nodes to generated documents and works out which environment a diagram
 * belongs to. A node key is the prefix, the sanitized application, a colon and an alias. The alias
 * is a short kind code, an underscore and the sanitized artifact name. NodeKey and NodeAlias build
 * these keys and TryParseNodeKey splits them back. Infer sorts the documents into two candidate
 * maps, one from Integration definitions and one from EntryPoint keys, then walks the diagram's
 * nodes and merges each node's matches from both maps. EnvironmentOf supplies the environment key
 * that Infer needs: it reads the provenance payload through EnvironmentFromPayload and falls back
 * to the diagram description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Gallerel.Libraries.Core.BizTalk.Articles.Rendering;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
namespace Gallerel.Libraries.Core.BizTalk.Articles
{
    /// <summary>
    /// Read-time inference of the links between BizTalk diagram nodes and the generated
    /// documents: an EntryPoint document links the diagram node of its receive port, and
    /// an Integration document links the diagram node of every artifact it declares.
    /// The diagram's environment comes from the BizTalk Snapshot Provenance custom
    /// metadata, else from the generated diagram's description.
    /// </summary>
    public static class BizTalkArticleNodeInference
    {
        /// <summary>
        /// IsBizTalkNode compares this prefix case-insensitively. TryParseNodeKey cuts off exactly
        /// this many characters, so any casing of the prefix parses the same way.
        /// </summary>
        public const string NodeKeyPrefix = "gen:biztalk:node:";

        /// <summary>
        /// EnvironmentOf compares this case-insensitively against CustomMetaData.Name.
        /// </summary>
        public const string SnapshotProvenanceCustomMetaDataName = "BizTalk Snapshot Provenance";

        private const string EntryPointReason = "documents this receive port (BizTalk Entry Point Article)";

        /// <summary>
        /// Captures the token after "Environment:" and optional whitespace, up to a dot, with no
        /// dots or whitespace inside it. "Environment: Prod." yields "Prod", while "Environment:
        /// Prod" with no closing dot does not match at all.
        /// </summary>
        private static readonly Regex DescriptionEnvironment = new(
            @"\bEnvironment:\s*(?<env>[^.\s]+)\.",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// False for a null diagram or a null node list. True as soon as any node's generation key
        /// carries the node prefix.
        /// </summary>
        public static bool HasBizTalkNodes(C4DiagramModel diagram) =>
            diagram is not null && diagram.Nodes?.Any(node => IsBizTalkNode(node.GenerationKey)) == true;

        public static bool IsBizTalkNode(string? generationKey) =>
            !string.IsNullOrEmpty(generationKey) &&
            generationKey.StartsWith(NodeKeyPrefix, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The environment key a BizTalk diagram belongs to. The BizTalk Snapshot
        /// Provenance custom metadata is the authority; the description of a
        /// generated BizTalk diagram is the fallback.
        /// </summary>
        public static string? EnvironmentOf(C4DiagramModel diagram, IEnumerable<CustomMetaData>? customMetaDatas)
        {
            // Provenance entries are tried in order, and the first value whose payload yields an
            // environment wins. Null lists, null entries and null values are skipped.
            foreach (var customMetaData in customMetaDatas ?? Enumerable.Empty<CustomMetaData>())
            {
                if (customMetaData is null ||
                    !string.Equals(customMetaData.Name, SnapshotProvenanceCustomMetaDataName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                foreach (var value in customMetaData.CustomValues ?? [])
                {
                    var environment = EnvironmentFromPayload(value?.Value);
                    if (!string.IsNullOrEmpty(environment))
                    {
                        return environment;
                    }
                }
            }

            // The description fallback applies only to diagrams whose own generation key marks
            // them as a generated BizTalk diagram, compared case-insensitively.
            if (diagram is not null &&
                !string.IsNullOrEmpty(diagram.GenerationKey) &&
                diagram.GenerationKey.StartsWith("gen:biztalk:diagram:", StringComparison.OrdinalIgnoreCase) &&
                !string.IsNullOrEmpty(diagram.Description))
            {
                var match = DescriptionEnvironment.Match(diagram.Description);
                // A captured "n/a" in any casing counts as no environment, so the method falls
                // through to null.
                if (match.Success && !string.Equals(match.Groups["env"].Value, "n/a", StringComparison.OrdinalIgnoreCase))
                {
                    return match.Groups["env"].Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the EnvironmentIdentifier property of a JSON object payload, matching the name
        /// case-insensitively. {"environmentIdentifier":" Prod "} gives "Prod". Null is returned
        /// for blank input, a root that is not an object, malformed JSON, no string-valued match,
        /// or a value that trims to empty.
        /// </summary>
        public static string? EnvironmentFromPayload(string? payload)
        {
            if (string.IsNullOrWhiteSpace(payload))
            {
                return null;
            }

            try
            {
                using var document = JsonDocument.Parse(payload);
                if (document.RootElement.ValueKind != JsonValueKind.Object)
                {
                    return null;
                }

                // The first string-valued property with this name decides the result, even when it
                // trims to empty. Properties with the same name but another value kind are passed
                // over.
                foreach (var property in document.RootElement.EnumerateObject())
                {
                    if (string.Equals(property.Name, "EnvironmentIdentifier", StringComparison.OrdinalIgnoreCase) &&
                        property.Value.ValueKind == JsonValueKind.String)
                    {
                        var environment = property.Value.GetString()?.Trim();
                        return string.IsNullOrEmpty(environment) ? null : environment;
                    }
                }
            }
            catch (JsonException)
            {
            }

            return null;
        }

        /// <summary>
        /// Returns null when either part is empty. The kind is kept as given and only the name is
        /// sanitized, so ("rp", "Orders In") gives "rp_Orders_In".
        /// </summary>
        public static string? NodeAlias(string? artifactKind, string? artifactName)
        {
            if (string.IsNullOrEmpty(artifactKind) || string.IsNullOrEmpty(artifactName))
            {
                return null;
            }

            return $"{artifactKind}_{Sanitize(artifactName)}";
        }

        /// <summary>
        /// The application is trimmed and sanitized; a blank one leaves an empty segment. (" My App
        /// ", "rp_Orders_In") gives "gen:biztalk:node:My_App:rp_Orders_In", and (null,
        /// "rp_Orders_In") gives "gen:biztalk:node::rp_Orders_In". The alias is appended unchanged.
        /// </summary>
        public static string NodeKey(string? applicationName, string nodeAlias) =>
            NodeKeyPrefix + (string.IsNullOrWhiteSpace(applicationName) ? string.Empty : Sanitize(applicationName.Trim())) + ":" + nodeAlias;

        /// <summary>
        /// The short node-alias prefix per BizTalk node type. The match is case-sensitive.
        /// </summary>
        public static string? NodeKindPrefix(string? nodeType)
        {
            if (string.IsNullOrEmpty(nodeType))
            {
                return null;
            }

            // Any other value gives null. ArtifactLabel turns these codes into readable labels,
            // except "map", "sch" and "pip", which it calls a plain artifact.
            return nodeType switch
            {
                "ReceivePort" => "rp",
                "ReceiveLocation" => "rl",
                "SendPort" => "sp",
                "SendPortGroup" => "spg",
                "Orchestration" => "orch",
                "Map" => "map",
                "Schema" => "sch",
                "Pipeline" => "pip",
                _ => null,
            };
        }

        /// <summary>
        /// Splits at the first colon after the prefix. NodeKey sanitizes the application, so it
        /// holds no colon, and any later colons stay in the alias. Returns false for keys without
        /// the node prefix, keys without a colon, or an empty alias. The application part may be
        /// empty.
        /// </summary>
        public static bool TryParseNodeKey(string? generationKey, out string application, out string alias)
        {
            application = null;
            alias = null;
            if (!IsBizTalkNode(generationKey))
            {
                return false;
            }

            var rest = generationKey[NodeKeyPrefix.Length..];
            var separator = rest.IndexOf(':');
            if (separator < 0)
            {
                return false;
            }

            application = rest[..separator];
            alias = rest[(separator + 1)..];
            return alias.Length > 0;
        }

        /// <summary>
        /// Replaces every character that is not a Unicode letter or digit with an underscore and
        /// keeps the length, so "Orders.In-1" becomes "Orders_In_1". Null becomes an empty string.
        /// Underscores map to themselves, so sanitizing twice gives the same result as sanitizing
        /// once.
        /// </summary>
        public static string Sanitize(string value) =>
            new((value ?? string.Empty).Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray());

        /// <summary>
        /// Joins the sanitized application and the alias with "|". Sanitizing twice changes
        /// nothing, so an application read from a node key matches the same application read from
        /// an Integration artifact. For example, "My App" and "My_App" both give
        /// "My_App|rp_Orders_In".
        /// </summary>
        private static string CandidateKey(string? application, string alias) =>
            (string.IsNullOrWhiteSpace(application) ? string.Empty : Sanitize(application.Trim())) + "|" + alias;

        /// <summary>
        /// Infers the node-to-document links for one diagram from its structured
        /// graph: own nodes map by application|alias; EntryPoint receive-port nodes
        /// of the diagram's environment link the matching entry-point document; any
        /// artifact a diagram-environment Integration document declares links it with
        /// the "through this ..." reason. Returns one entry per diagram-node id;
        /// diagrams with no BizTalk nodes return nothing.
        /// </summary>
        public static Dictionary<int, List<C4NodeArticleLinkModel>> Infer(
            C4DiagramModel diagram,
            string environmentKey,
            IEnumerable<Article> generatedDocuments)
        {
            // Every early exit returns this empty dictionary, never null.
            var result = new Dictionary<int, List<C4NodeArticleLinkModel>>();
            if (diagram?.Nodes is null || string.IsNullOrEmpty(environmentKey) || generatedDocuments is null)
            {
                return result;
            }

            // Both maps compare keys case-insensitively. The first holds Integration artifacts
            // keyed by application|alias. The second holds EntryPoint receive ports keyed by alias
            // alone, so those documents match a receive-port node in any application.
            var ownCandidates = new Dictionary<string, List<(Article Article, string Reason)>>(StringComparer.OrdinalIgnoreCase);
            var inferredCandidates = new Dictionary<string, List<(Article Article, string Reason)>>(StringComparer.OrdinalIgnoreCase);
            // Built with an empty name, these keys serve as prefixes for the environment's
            // EntryPoint and Integration document keys. The prefixes are compared ordinally, so
            // the match is case-sensitive.
            var entryPointPrefix = BizTalkGenerationKeys.EntryPoint(environmentKey, string.Empty);
            var integrationPrefix = BizTalkGenerationKeys.Integration(environmentKey, string.Empty);

            foreach (var document in generatedDocuments)
            {
                // Only documents that have an id and a generation key, are not deleted, have no
                // parent and are of the Standard type take part.
                if (document?.ArticleId is null ||
                    document.IsDeleted ||
                    document.ParentId is not null ||
                    document.DocumentType != ArticleDocumentType.Standard ||
                    string.IsNullOrEmpty(document.GenerationKey))
                {
                    continue;
                }

                if (document.GenerationKey.StartsWith(entryPointPrefix, StringComparison.Ordinal))
                {
                    // The text after the entry-point prefix is taken as the receive-port name and
                    // turned into an "rp_" alias.
                    AddCandidate(inferredCandidates, NodeAlias("rp", document.GenerationKey[entryPointPrefix.Length..]),
                        document, EntryPointReason);
                    continue;
                }

                if (!document.GenerationKey.StartsWith(integrationPrefix, StringComparison.Ordinal))
                {
                    continue;
                }

                var definition = BizTalkIntegrationGenerationDefinition.Parse(document.GenerationDefinition);
                // A definition that does not parse is skipped. A definition without an
                // EnvironmentKey counts as belonging to the requested environment.
                if (definition is null || !string.Equals(definition.EnvironmentKey ?? environmentKey, environmentKey, StringComparison.Ordinal))
                {
                    continue;
                }

                foreach (var artifact in definition.Artifacts)
                {
                    var alias = NodeAlias(artifact.Kind, artifact.Name);
                    // An artifact with an empty kind or name yields a null key, which AddCandidate
                    // ignores.
                    AddCandidate(ownCandidates, alias is null ? null : CandidateKey(artifact.ApplicationName, alias),
                        document, $"documents a route through this {ArtifactLabel(artifact.Kind)} (BizTalk Integration Article)");
                }
            }

            // With no candidates no node can match, so the walk over the nodes is skipped.
            if (ownCandidates.Count == 0 && inferredCandidates.Count == 0)
            {
                return result;
            }

            foreach (var node in diagram.Nodes)
            {
                // Nodes whose keys are not well-formed node keys are skipped.
                if (!TryParseNodeKey(node.GenerationKey, out var application, out var alias))
                {
                    continue;
                }

                var candidates = new List<(Article Article, string Reason)>();
                // Integration matches come first. An EntryPoint document already listed for this
                // node is not added again, so it keeps its Integration reason.
                if (ownCandidates.TryGetValue(CandidateKey(application, alias), out var own))
                {
                    candidates.AddRange(own);
                }

                if (inferredCandidates.TryGetValue(alias, out var inferred))
                {
                    candidates.AddRange(inferred.Where(entry =>
                        !candidates.Any(c => c.Article.ArticleId == entry.Article.ArticleId)));
                }

                if (candidates.Count == 0)
                {
                    continue;
                }

                var links = new List<C4NodeArticleLinkModel>(candidates.Count);
                foreach (var (article, reason) in candidates)
                {
                    links.Add(new C4NodeArticleLinkModel
                    {
                        C4DiagramNodeArticleId = 0,
                        C4DiagramNodeId = node.C4DiagramNodeId,
                        ArticleId = article.ArticleId!.Value,
                        ArticleTitle = article.Title ?? string.Empty,
                        ContentType = (byte)article.ContentType,
                        LinkOrigin = C4LinkOriginType.Inferred,
                        InferredReason = reason,
                    });
                }

                // Each node's links are ordered by title, case-insensitively, with the article id
                // breaking ties. A node id seen again overwrites the earlier entry.
                result[node.C4DiagramNodeId] = [.. links
                    .OrderBy(link => link.ArticleTitle, StringComparer.OrdinalIgnoreCase)
                    .ThenBy(link => link.ArticleId)];
            }

            return result;
        }

        /// <summary>
        /// The kind is lowercased first, so "RP" and "rp" give the same label. Codes not listed
        /// here, such as "map", give "artifact".
        /// </summary>
        private static string ArtifactLabel(string? kind) =>
            kind?.ToLowerInvariant() switch
            {
                "rp" => "receive port",
                "rl" => "receive location",
                "sp" => "send port",
                "spg" => "send port group",
                "orch" => "orchestration",
                _ => "artifact",
            };

        /// <summary>
        /// A null or empty key is ignored. Within one key each document, identified by ArticleId,
        /// appears only once, and its first reason is the one kept.
        /// </summary>
        internal static void AddCandidate(
            Dictionary<string, List<(Article Article, string Reason)>> candidates,
            string? key,
            Article article,
            string reason)
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            if (!candidates.TryGetValue(key, out var entries))
            {
                entries = [];
                candidates[key] = entries;
            }

            if (!entries.Any(entry => entry.Article.ArticleId == article.ArticleId))
            {
                entries.Add((article, reason));
            }
        }
    }
}
