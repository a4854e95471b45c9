/*
 * Declares private nested records that the persistence service uses to hold BizTalk snapshot
 * provenance, persisted diagram identities with node lookups, service relation pairs, runtime edge
 * selections with their issues, and filter criteria. The records only carry data, and the
 * service's methods build and read them.
 */
using Dapper;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Gallerel.Contracts.LogRestApi.Diagram;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using Gallerel.WebApiCore.DALSql.Exceptions;
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Gallerel.WebAPICore.Services;

/// <summary>
/// Implements <see cref="IBizTalkC4PersistenceService"/>.
/// </summary>
public partial class BizTalkC4PersistenceService : IBizTalkC4PersistenceService
{
    private sealed partial record BizTalkSnapshotProvenance
    {
        /// <summary>
        /// Each property is init-only, so its value is fixed once an object initializer sets it;
        /// the accessors read and write the backing fields directly.
        /// </summary>
        public string Source { get => ekl; init => ekl = value; }

        public string EnvironmentIdentifier { get => ekm; init => ekm = value; }

        public IReadOnlyList<string> SelectedApplications { get => ekn; init => ekn = value; }

        public DateTimeOffset GeneratedAtUtc { get => eko; init => eko = value; }

        public bool RuntimeEvidenceContributed { get => ekp; init => ekp = value; }
    }

    /// <summary>
    /// This positional record puts the provenance values together with the diagram type, subject
    /// and primary-application details in one flat shape.
    /// </summary>
    private sealed record BizTalkSnapshotProvenancePayload(
        string Source,
        string EnvironmentIdentifier,
        IReadOnlyList<string> SelectedApplications,
        DateTimeOffset GeneratedAtUtc,
        bool RuntimeEvidenceContributed,
        string DiagramType,
        string DiagramSubjectName,
        string DiagramSubjectKey,
        string PrimaryApplication,
        bool IncludesReferencedApplications);

    /// <summary>
    /// NodeIdsByTopologyId and NodeGenerationKeysByTopologyId map topology identifiers to persisted
    /// node ids and generation keys. SubjectBoundaryId is nullable, so a diagram can be recorded
    /// without a subject boundary id.
    /// </summary>
    private sealed record PersistedBizTalkDiagram(
        C4DiagramType DiagramType,
        int DiagramId,
        string SubjectKey,
        Dictionary<string, int> NodeIdsByTopologyId,
        Dictionary<string, string> NodeGenerationKeysByTopologyId,
        int? SubjectBoundaryId);

    /// <summary>
    /// Record equality compares by value, so two pairs with the same source and target ids are
    /// equal and collapse to one entry in a set or as a dictionary key.
    /// </summary>
    private sealed record ServiceRelationPair(int SourceServiceId, int TargetServiceId);

    /// <summary>
    /// Returns the selected runtime edges together with the issue messages gathered while selecting
    /// them.
    /// </summary>
    private sealed record DynamicRuntimeEdgeSelectionResult(
        List<BizTalkTopologyEdgeDto> Edges,
        List<string> Issues);

    private sealed partial record FilterCriterion(
        FilterSourceKind SourceKind,
        FilterCriterionKind Kind,
        string Value);
}
