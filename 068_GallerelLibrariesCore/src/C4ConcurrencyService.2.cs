/*
 * Turns a diagram into a content fingerprint and uses it to decide whether a client's write was
 * based on the latest server state. ComputeETag passes the diagram through NormalizeDiagram into
 * the nested Normalized* shapes, serializes that projection to JSON, hashes the UTF-8 bytes with
 * SHA-256 and prefixes the lowercase hex. CheckWrite recomputes the fingerprint of the current
 * server diagram and compares it with the client's value, returning null on an exact match or a
 * conflict carrying both values and three suggested actions. The class has no fields, so calls
 * share no state and can come in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Common.Utilities;
using Gallerel.Libraries.DAL.Repositories;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.StaticLoggerFactory;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Optimistic concurrency for C4Workspace saves. Computes a deterministic
    /// <c>sha256:&lt;hex&gt;</c> ETag from a normalized (id-sorted, volatile-stripped) serialization of the
    /// diagram, so reordering or re-saving an unchanged graph yields the same ETag, and compares it to the
    /// client's <c>expectedLatestETag</c> (from context/latest, SaveContract 7.1/7.11). Strict optimistic
    /// default: a mismatch is a conflict, never a silent merge (reconcile-contract.md section 5). Pure
    /// comparison over the given diagram; unit-testable without persistence.
    /// </summary>
    public sealed class C4ConcurrencyService : IC4ConcurrencyService
    {
        /// <summary>
        /// Returns "sha256:" followed by 64 lowercase hex characters, 71 characters in all, because
        /// SHA-256 yields 32 bytes and each byte becomes two digits. The value depends only on the
        /// fields NormalizeDiagram copies and on how the serializer writes them. Adding, removing
        /// or renaming a property of a Normalized* class therefore changes the ETag of every
        /// existing diagram, and any client holding an old ETag will then get a conflict.
        /// </summary>
        public string ComputeETag(C4DiagramModel diagram)
        {
            // A null diagram is hashed as an empty model, so ComputeETag(null) and ComputeETag(new
            // C4DiagramModel()) give the same value.
            var normalized = NormalizeDiagram(diagram ?? new C4DiagramModel());
            var bytes = Encoding.UTF8.GetBytes(JsonSerializerWrapper.SerializeToJson(normalized));
            var hash = SHA256.HashData(bytes);
            var sb = new StringBuilder("sha256:");
            foreach (var b in hash)
            {
                // x2 pads each byte to two lowercase digits, so 10 becomes 0a and 255 becomes ff.
                // Without padding, distinct hashes could print the same: bytes 01 23 and 12 03
                // would both read 123.
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// A null or empty clientETag can never match, because the server value always starts with
        /// sha256:. Such a write is therefore always reported as a conflict.
        /// </summary>
        public C4ConcurrencyConflict CheckWrite(C4DiagramModel current, string clientETag)
        {
            StaticApplicationLogger.Logger.LogDebug(
               "Checking write conflict. ClientETag: {clientETag}.", C4LogHelpers.ShortId(clientETag));

            // The server value goes through NormalizeDiagram, so edits made only to fields it
            // drops leave the ETag unchanged and never raise a conflict here.
            var serverETag = ComputeETag(current ?? new C4DiagramModel());
            // Ordinal comparison is case-sensitive, so a client that sends the same hash in
            // uppercase hex is reported as a conflict.
            if (string.Equals(serverETag, clientETag, StringComparison.Ordinal))
            {
                StaticApplicationLogger.Logger.LogDebug("Concurrency check OK. ServerETag: {serverETag}.", C4LogHelpers.ShortId(serverETag));
                return null;
            }

            StaticApplicationLogger.Logger.LogWarning(
               "Concurrency conflict detected. ClientETag: {clientETag}. ServerETag: {serverETag}.",
               C4LogHelpers.ShortId(clientETag), C4LogHelpers.ShortId(serverETag));

            // Every conflict lists the same actions in the same fixed order. The method does not
            // choose among them.
            return new C4ConcurrencyConflict
            {
                ClientETag = clientETag,
                ServerETag = serverETag,
                SuggestedActions = new List<C4ConcurrencyAction>
                {
                    C4ConcurrencyAction.Reload,
                    C4ConcurrencyAction.ApplyAsPatch,
                    C4ConcurrencyAction.CreateBranchFromCurrent
                }
            };
        }

        /// <summary>
        /// Produce a stable, comparable projection of the diagram: header attributes only, collections
        /// sorted by id, and server-owned/cosmetic fields (RowVersion, ModifiedAt/By, PosX/PosY,
        /// SortOrder, detail payloads) removed, so id-sorting differences and volatile fields never change
        /// the ETag.
        /// </summary>
        private static NormalizedDiagram NormalizeDiagram(C4DiagramModel d)
        {
            // Nodes, boundaries and connectors are sorted by id with a stable OrderBy, so entries
            // that share an id keep their input order, and that order still affects the hash. Open
            // is copied in its given order without sorting, so reordering open questions changes
            // the ETag. A null Open also stays null instead of becoming an empty list, unlike the
            // three element collections. ViewPreferences is rebuilt flag by flag, so only the
            // listed flags count. Open items and ElementReference are passed through whole.
            return new NormalizedDiagram
            {
                Kind = d.Kind,
                Level = d.Level,
                Title = d.Title,
                Description = d.Description,
                Status = d.Status,
                Audience = d.Audience,
                Purpose = d.Purpose,
                ChangeType = d.ChangeType,
                TargetState = d.TargetState,
                ContainerSubgraphId = d.ContainerSubgraphId,
                IntegrationContainerAlias = d.IntegrationContainerAlias,
                Owner = d.Owner,
                Domain = d.Domain,
                Notes = d.Notes,
                Open = d.Open == null ? null : new List<C4OpenQuestionModel>(d.Open),
                ViewPreferences = d.ViewPreferences == null ? null : new C4ViewPreferencesModel
                {
                    Style = d.ViewPreferences.Style,
                    ShowLegend = d.ViewPreferences.ShowLegend,
                    ShowDetails = d.ViewPreferences.ShowDetails,
                    ShowDescriptions = d.ViewPreferences.ShowDescriptions,
                    ShowTechnology = d.ViewPreferences.ShowTechnology,
                    ShowTags = d.ViewPreferences.ShowTags,
                    DrawElementBoundaries = d.ViewPreferences.DrawElementBoundaries,
                    IndependentElements = d.ViewPreferences.IndependentElements,
                    IndependentGroups = d.ViewPreferences.IndependentGroups
                },
                Nodes = (d.Nodes ?? new List<C4DiagramNodeModel>()).OrderBy(n => n.C4DiagramNodeId).Select(n => new NormalizedNode
                {
                    C4DiagramNodeId = n.C4DiagramNodeId,
                    Alias = n.Alias,
                    DisplayName = n.DisplayName,
                    C4ElementKind = n.C4ElementKind,
                    Placement = n.Placement,
                    ParentSystemId = n.ParentSystemId,
                    C4DiagramBoundaryId = n.C4DiagramBoundaryId,
                    RepositoryEntityType = n.RepositoryEntityType,
                    RepositoryEntityId = n.RepositoryEntityId,
                    Description = n.Description,
                    TechnologySummary = n.TechnologySummary,
                    ExternalType = n.ExternalType,
                    Status = n.Status,
                    Owner = n.Owner,
                    TagsJson = n.TagsJson,
                    RuntimeStep = n.RuntimeStep,
                    NodeOrder = n.NodeOrder,
                    ElementReference = n.ElementReference,
                    RepositoryEntityStatus = n.RepositoryEntityStatus,
                    AffectedByChange = n.AffectedByChange,
                    ChangeReason = n.ChangeReason
                }).ToList(),
                Boundaries = (d.Boundaries ?? new List<C4DiagramBoundaryModel>()).OrderBy(b => b.C4DiagramBoundaryId).Select(b => new NormalizedBoundary
                {
                    C4DiagramBoundaryId = b.C4DiagramBoundaryId,
                    Alias = b.Alias,
                    DisplayName = b.DisplayName,
                    BoundaryKind = b.BoundaryKind,
                    ParentC4DiagramBoundaryId = b.ParentC4DiagramBoundaryId,
                    Label = b.Label,
                    Description = b.Description,
                    Status = b.Status,
                    Owner = b.Owner,
                    TagsJson = b.TagsJson
                }).ToList(),
                Connectors = (d.Connectors ?? new List<C4DiagramConnectorModel>()).OrderBy(c => c.C4DiagramConnectorId).Select(c => new NormalizedConnector
                {
                    C4DiagramConnectorId = c.C4DiagramConnectorId,
                    SourceC4DiagramNodeId = c.SourceC4DiagramNodeId,
                    TargetC4DiagramNodeId = c.TargetC4DiagramNodeId,
                    Direction = c.Direction,
                    Label = c.Label,
                    Description = c.Description,
                    Protocol = c.Protocol,
                    FlowType = c.FlowType,
                    Status = c.Status,
                    Url = c.Url,
                    TagsJson = c.TagsJson,
                    RelOrder = c.RelOrder,
                    AffectedByChange = c.AffectedByChange,
                    ChangeReason = c.ChangeReason
                }).ToList()
            };
        }

        /// <summary>
        /// Serialization input for the ETag. It holds only the header fields, view flags and sorted
        /// element lists that NormalizeDiagram copies, and ComputeETag uses it only to feed the
        /// serializer.
        /// </summary>
        internal sealed class NormalizedDiagram
        {
            public string Kind { get; set; }
            public string Level { get; set; }
            public string Title { get; set; }
            public string Description { get; set; }
            public string Status { get; set; }
            public string Audience { get; set; }
            public string Purpose { get; set; }
            public string ChangeType { get; set; }
            public string TargetState { get; set; }
            public string ContainerSubgraphId { get; set; }
            public string IntegrationContainerAlias { get; set; }
            public string Owner { get; set; }
            public string Domain { get; set; }
            public string Notes { get; set; }
#pragma warning disable CA1002
            /// <summary>
            /// Open question models are stored as given, so every property they carry takes part in
            /// the hash.
            /// </summary>
            public List<C4OpenQuestionModel> Open { get; set; }
#pragma warning restore CA1002
            public C4ViewPreferencesModel ViewPreferences { get; set; }
#pragma warning disable CA1002
            /// <summary>
            /// These three lists are already sorted by element id when NormalizeDiagram assigns
            /// them.
            /// </summary>
            public List<NormalizedNode> Nodes { get; set; }
            public List<NormalizedBoundary> Boundaries { get; set; }
            public List<NormalizedConnector> Connectors { get; set; }
#pragma warning restore CA1002
        }

        /// <summary>
        /// Has no property for the node fields NormalizeDiagram drops, so those fields cannot reach
        /// the hash.
        /// </summary>
        internal sealed class NormalizedNode
        {
            public int C4DiagramNodeId { get; set; }
            public string Alias { get; set; }
            public string DisplayName { get; set; }
            public string C4ElementKind { get; set; }
            public string Placement { get; set; }
            public int? ParentSystemId { get; set; }
            public int? C4DiagramBoundaryId { get; set; }
            public string RepositoryEntityType { get; set; }
            public int? RepositoryEntityId { get; set; }
            public string Description { get; set; }
            public string TechnologySummary { get; set; }
            public string ExternalType { get; set; }
            public string Status { get; set; }
            public string Owner { get; set; }
            public string TagsJson { get; set; }
            public int? RuntimeStep { get; set; }
            /// <summary>
            /// NodeOrder is kept, so changing a node's order changes the ETag even though the list
            /// itself is sorted by id.
            /// </summary>
            public int NodeOrder { get; set; }
            public C4ElementReferenceModel ElementReference { get; set; }
            public string RepositoryEntityStatus { get; set; }
            public bool? AffectedByChange { get; set; }
            public string ChangeReason { get; set; }
        }

        /// <summary>
        /// Boundary fields that feed the ETag. The parent id is included, so moving a boundary
        /// under another parent changes the hash.
        /// </summary>
        internal sealed class NormalizedBoundary
        {
            public int C4DiagramBoundaryId { get; set; }
            public string Alias { get; set; }
            public string DisplayName { get; set; }
            public string BoundaryKind { get; set; }
            public int? ParentC4DiagramBoundaryId { get; set; }
            public string Label { get; set; }
            public string Description { get; set; }
            public string Status { get; set; }
            public string Owner { get; set; }
            public string TagsJson { get; set; }
        }

        /// <summary>
        /// Connector fields that feed the ETag. Both endpoints and RelOrder are included, so
        /// re-targeting or reordering a relationship changes the hash.
        /// </summary>
        internal sealed class NormalizedConnector
        {
            public int C4DiagramConnectorId { get; set; }
            public int SourceC4DiagramNodeId { get; set; }
            public int TargetC4DiagramNodeId { get; set; }
            public string Direction { get; set; }
            public string Label { get; set; }
            public string Description { get; set; }
            public string Protocol { get; set; }
            public string FlowType { get; set; }
            public string Status { get; set; }
            public string Url { get; set; }
            public string TagsJson { get; set; }
            public int? RelOrder { get; set; }
            public bool? AffectedByChange { get; set; }
            public string ChangeReason { get; set; }
        }
    }
}
