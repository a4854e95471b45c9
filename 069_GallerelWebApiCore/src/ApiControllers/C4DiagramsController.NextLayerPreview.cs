/*
 * Two POST endpoints run the same checks in the same order: a request body is present, exactly one
 * focus (node or boundary) is given, the diagram exists, the target type is a defined enum value,
 * the layer change is allowed, and the focus shape suits the target. Both then build the preview
 * with BuildNextLayerPreview. Preview returns that result and writes nothing. Apply merges request
 * overrides with the preview's scope suggestions and resolves a subject. It then inserts the
 * diagram, a subject boundary, seeded nodes with their layout, and connectors under one ambient
 * TransactionScope that is completed only after every write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Transactions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.ApiControllers.Dtos;
using Gallerel.WebAPICore.Filters;

namespace Gallerel.WebApiCore.ApiControllers;

public partial class C4DiagramsController
{
	/// <summary>
	/// Read-only counterpart of ApplyNextLayer; keep the two check sequences in step when changing
	/// either.
	/// </summary>
	[HttpPost("{id:int}/next-layer/preview")]
	[Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
	[ProducesResponseType(typeof(C4GenerateNextLayerPreviewResponseDto), 200)]
	[ProducesResponseType(typeof(Error), 400)]
	[ProducesResponseType(typeof(Error), 401)]
	[ProducesResponseType(typeof(Error), 404)]
	[ProducesResponseType(typeof(Error), 422)]
	[ProducesResponseType(typeof(Error), 500)]
	public async Task<ActionResult<ApiCollection>> PreviewNextLayer(int id, [FromBody] C4GenerateNextLayerPreviewRequestDto request)
	{
		try
		{
			// A missing body is rejected with 400 before the diagram lookup, so a bad request
			// costs no repository call.
			if (request == null)
			{
				var badRequest = ApiCollectionHelper.GetApiCollection(400, "request is required.");
				return BadRequest(badRequest);
			}

			var hasFocusedNode = request.SourceNodeId.HasValue;
			var hasBoundaryFocus = request.SourceBoundaryId.HasValue;
			// Equal flags mean both or neither focus was sent. SourceNodeId 7 with no boundary
			// passes, while both null or both set get 400.
			if (hasFocusedNode == hasBoundaryFocus)
			{
				var badRequest = ApiCollectionHelper.GetApiCollection(400, "Exactly one of SourceNodeId or SourceBoundaryId must be provided.");
				return BadRequest(badRequest);
			}

			// The diagram lookup comes after the request-shape checks, so a malformed body gets
			// 400 even when the id is unknown.
			var sourceDiagram = await ResolveDiagramAsync(id);
			if (sourceDiagram == null)
			{
				return DiagramNotFound(id);
			}

			// The raw integer is checked before the cast below; for example, 99 with no matching
			// member gets 400 instead of an undefined enum value.
			if (!Enum.IsDefined(typeof(C4DiagramType), request.TargetDiagramType))
			{
				var badRequest = ApiCollectionHelper.GetApiCollection(400, $"Unsupported target diagram type '{request.TargetDiagramType}'.");
				return BadRequest(badRequest);
			}

			var targetDiagramType = (C4DiagramType)request.TargetDiagramType;
			// A non-null message means the source-to-target layer change is not allowed; a
			// well-formed but rejected request is answered with 422.
			var transitionError = ValidateNextLayerTransition(sourceDiagram.DiagramType, targetDiagramType);
			if (transitionError != null)
			{
				var unprocessable = ApiCollectionHelper.GetApiCollection(422, transitionError);
				return UnprocessableEntity(unprocessable);
			}

			// Decides whether the target type accepts a boundary focus or a node focus, using the
			// flag computed above.
			var sourceShapeError = ValidateNextLayerSourceShape(targetDiagramType, hasBoundaryFocus);
			if (sourceShapeError != null)
			{
				var unprocessable = ApiCollectionHelper.GetApiCollection(422, sourceShapeError);
				return UnprocessableEntity(unprocessable);
			}

			// Returns a pair of preview and error text. The owning-system resolver is passed as a
			// method group for the builder to call.
			var previewResult = BuildNextLayerPreview(sourceDiagram, targetDiagramType, request.SourceNodeId, request.SourceBoundaryId, _useContracts, ResolveOwningSystem);
			// Error text means the focused node or boundary was not found in the source diagram,
			// so 404 is returned.
			if (previewResult.Item2 != null)
			{
				var notFound = ApiCollectionHelper.GetApiCollection(404, previewResult.Item2);
				return NotFound(notFound);
			}

			var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, previewResult.Item1);
			return Ok(collection);
		}
		catch (Exception ex)
		{
			// Any exception thrown during checking or preview building becomes an error response
			// through EndpointError.
			return EndpointError(ex, "Could not preview next-layer C4 generation", "PreviewNextLayer");
		}
	}

	[HttpPost("{id:int}/next-layer/apply")]
	[Authorize(Policy = "Administrator | Repository_C:Repository_C4DiagramSets")]
	[C4RepositoryAccess(C4RepositoryUse.Modify)]
	[ProducesResponseType(typeof(C4GenerateNextLayerApplyResponseDto), 201)]
	[ProducesResponseType(typeof(Error), 400)]
	[ProducesResponseType(typeof(Error), 401)]
	[ProducesResponseType(typeof(Error), 404)]
	[ProducesResponseType(typeof(Error), 422)]
	[ProducesResponseType(typeof(Error), 500)]
	public async Task<ActionResult<ApiCollection>> ApplyNextLayer(int id, [FromBody] C4GenerateNextLayerApplyRequestDto request)
	{
		// Created before the try so that every insert made by this request carries the same
		// correlation id.
		var correlationId = SequentialGuid.NewSequentialGuid();

		try
		{
			if (request == null)
			{
				var badRequest = ApiCollectionHelper.GetApiCollection(400, "request is required.");
				return BadRequest(badRequest);
			}

			var hasFocusedNode = request.SourceNodeId.HasValue;
			var hasBoundaryFocus = request.SourceBoundaryId.HasValue;
			if (hasFocusedNode == hasBoundaryFocus)
			{
				var badRequest = ApiCollectionHelper.GetApiCollection(400, "Exactly one of SourceNodeId or SourceBoundaryId must be provided.");
				return BadRequest(badRequest);
			}

			var sourceDiagram = await ResolveDiagramAsync(id);
			if (sourceDiagram == null)
			{
				return DiagramNotFound(id);
			}

			if (!Enum.IsDefined(typeof(C4DiagramType), request.TargetDiagramType))
			{
				var badRequest = ApiCollectionHelper.GetApiCollection(400, $"Unsupported target diagram type '{request.TargetDiagramType}'.");
				return BadRequest(badRequest);
			}

			var targetDiagramType = (C4DiagramType)request.TargetDiagramType;
			var transitionError = ValidateNextLayerTransition(sourceDiagram.DiagramType, targetDiagramType);
			if (transitionError != null)
			{
				var unprocessable = ApiCollectionHelper.GetApiCollection(422, transitionError);
				return UnprocessableEntity(unprocessable);
			}

			var sourceShapeError = ValidateNextLayerSourceShape(targetDiagramType, hasBoundaryFocus);
			if (sourceShapeError != null)
			{
				var unprocessable = ApiCollectionHelper.GetApiCollection(422, sourceShapeError);
				return UnprocessableEntity(unprocessable);
			}

			// The preview is rebuilt on the server, so apply never relies on a preview the client
			// fetched earlier.
			var previewResult = BuildNextLayerPreview(sourceDiagram, targetDiagramType, request.SourceNodeId, request.SourceBoundaryId, _useContracts, ResolveOwningSystem);
			if (previewResult.Item2 != null)
			{
				var notFound = ApiCollectionHelper.GetApiCollection(404, previewResult.Item2);
				return NotFound(notFound);
			}

			var preview = previewResult.Item1;
			var resolvedRequiredScopeEntityType = preview.RequiredScopeEntityType;
			// Each scope field falls back to the preview's suggestion on its own. A request with
			// only TargetScopeEntityId 12 keeps the suggested type and name, with id 12.
			var resolvedScopeEntityType = request.TargetScopeEntityType ?? preview.SuggestedScopeEntityType;
			var resolvedScopeEntityId = request.TargetScopeEntityId ?? preview.SuggestedScopeEntityId;
			var resolvedScopeEntityName = request.TargetScopeEntityName ?? preview.SuggestedScopeEntityName;

			// Only targets whose preview reports a required scope type are checked here; a scope
			// error stops the request with 422 before anything is written.
			if (resolvedRequiredScopeEntityType.HasValue && C4ModelRules.GetScopeError(targetDiagramType, resolvedScopeEntityType, resolvedScopeEntityId, true) != null)
			{
				var scopeRequired = ApiCollectionHelper.GetApiCollection(422, $"Target {targetDiagramType} diagrams require a {C4ModelRules.ScopeLabel(targetDiagramType)} scope before the draft can be created.");
				return UnprocessableEntity(scopeRequired);
			}

			// Yields the subject entity type, id and name as a tuple that is used below for labels
			// and component binding.
			var resolvedSubject = ResolveNextLayerSubject(sourceDiagram, request.SourceNodeId, targetDiagramType, resolvedScopeEntityType, resolvedScopeEntityId, resolvedScopeEntityName);
			var subjectEntityType = resolvedSubject.Item1;
			var subjectEntityId = resolvedSubject.Item2;
			// The trimmed subject name wins. Otherwise a known type name plus id gives a label
			// such as "Container #42"; failing both, the preview's focus name is used.
			var scopeEntityLabel = string.IsNullOrWhiteSpace(resolvedSubject.Item3)
				? (GetScopeEntityTypeName(subjectEntityType) is { } subjectTypeName && subjectEntityId.HasValue ? $"{subjectTypeName} #{subjectEntityId.Value}" : preview.SourceFocusName)
				: resolvedSubject.Item3.Trim();

			// Only Component targets whose subject is a Container or Application with an id get a
			// component subject; for any other target, the diagram's subject fields stay null.
			C4EntityReference componentSubject = targetDiagramType == C4DiagramType.Component && subjectEntityId.HasValue &&
				subjectEntityType is (int)C4NodeEntityType.Container or (int)C4NodeEntityType.Application
				? new C4EntityReference((C4NodeEntityType)subjectEntityType!.Value, subjectEntityId.Value)
				: null;

			// Falls back to "unknown" when the request has no identity name, so the audit fields
			// are never null.
			var currentUser = HttpContext.User?.Identity?.Name ?? "unknown";

			// The async-flow option lets the ambient transaction follow the awaits below; without
			// it, the scope cannot be disposed correctly after an await.
			using var transaction = new System.Transactions.TransactionScope(
				System.Transactions.TransactionScopeOption.Required,
				System.Transactions.TransactionScopeAsyncFlowOption.Enabled);

			// The draft stays in the source's diagram set, copies its mode and sharing flag, and
			// starts in the Design state.
			var createdDiagram = new C4DiagramModel
			{
				C4DiagramSetId = sourceDiagram.C4DiagramSetId,
				Name = BuildNextLayerDraftName(targetDiagramType, scopeEntityLabel),
				Description = BuildNextLayerDraftDescription(sourceDiagram, preview, string.IsNullOrWhiteSpace(resolvedScopeEntityName) ? scopeEntityLabel : resolvedScopeEntityName.Trim()),
				DiagramType = targetDiagramType,
				DiagramState = C4DiagramState.Design,
				DiagramMode = sourceDiagram.DiagramMode,
				ScopeEntityType = resolvedScopeEntityType,
				ScopeEntityId = resolvedScopeEntityId,
				ScopeEntityName = resolvedScopeEntityName,
				SubjectEntityType = componentSubject?.EntityType,
				SubjectEntityId = componentSubject?.EntityId,
				IsShared = sourceDiagram.IsShared,
				CreatedBy = currentUser,
				ChangedBy = currentUser
			};

			// The model returned by the insert carries the new diagram id that every later insert
			// refers to.
			createdDiagram = await _c4repository.InsertAsync(createdDiagram, correlationId);
			var createdDiagramId = createdDiagram.C4DiagramId;

			// A null binding leaves the subject boundary without a repository entity type or id.
			var subjectBoundaryBinding = C4ModelRules.SubjectBoundaryBinding(targetDiagramType,
				resolvedScopeEntityType, resolvedScopeEntityId, componentSubject?.EntityType, componentSubject?.EntityId);
			var subjectBoundary = new C4DiagramBoundaryModel
			{
				C4DiagramId = createdDiagramId,
				Alias = BuildNextLayerSubjectAlias(targetDiagramType, scopeEntityLabel, subjectEntityId),
				DisplayName = scopeEntityLabel,
				BoundaryType = targetDiagramType == C4DiagramType.Container ? 2 : 4,
				BoundaryOrder = 0,
				Description = "Subject boundary",
				IsSubjectBoundary = true,
				RepositoryEntityType = subjectBoundaryBinding != null ? (int)subjectBoundaryBinding.EntityType : null,
				RepositoryEntityId = subjectBoundaryBinding?.EntityId
			};
			// This insert returns only the id, so it is written back onto the model before the
			// layout step reads the boundary.
			var subjectBoundaryId = await _boundaryRepository.InsertAsync(subjectBoundary, correlationId);
			subjectBoundary.C4DiagramBoundaryId = subjectBoundaryId;

			List<C4DiagramNodeModel> seededNodes;
			List<C4DiagramConnectorModel> seedConnectors;
			var placeholderCreated = true;

			// Component seeding needs both a component subject and a node focus that still exists
			// in the source diagram; a boundary focus or a missing node falls back to placeholder
			// seeding.
			if (componentSubject != null && request.SourceNodeId.HasValue)
			{
				var source = sourceDiagram.Nodes.FirstOrDefault(node => node.C4DiagramNodeId == request.SourceNodeId.Value);
				if (source != null)
				{
					(seededNodes, seedConnectors) = await SeedComponentDraftAsync(sourceDiagram, source, componentSubject, createdDiagramId, subjectBoundaryId, scopeEntityLabel, correlationId);
					placeholderCreated = false;
				}
				else
				{
					(seededNodes, seedConnectors) = await SeedPlaceholderDraftAsync(sourceDiagram, request, targetDiagramType, createdDiagramId, subjectBoundaryId, scopeEntityLabel, subjectBoundaryBinding, correlationId);
				}
			}
			else
			{
				(seededNodes, seedConnectors) = await SeedPlaceholderDraftAsync(sourceDiagram, request, targetDiagramType, createdDiagramId, subjectBoundaryId, scopeEntityLabel, subjectBoundaryBinding, correlationId);
			}

			// Layout is assigned and persisted for the seeded nodes before any connector is
			// inserted.
			await AssignAndPersistNextLayerSeedLayoutAsync(createdDiagram.DiagramType, subjectBoundary, seededNodes, correlationId);

			foreach (var connector in seedConnectors)
			{
				await _c4repository.InsertConnectorAsync(connector, correlationId);
			}

			var applyResponse = new C4GenerateNextLayerApplyResponseDto
			{
				C4DiagramId = createdDiagramId,
				C4DiagramSetId = createdDiagram.C4DiagramSetId,
				Name = createdDiagram.Name,
				DiagramType = (int)createdDiagram.DiagramType,
				RedirectUrl = $"/Repository/C4DiagramSets/{createdDiagram.C4DiagramSetId}/Diagrams/{createdDiagramId}/design",
				PlaceholderCreated = placeholderCreated
			};

			// Reached only after all inserts succeed; an exception before this leaves the scope
			// incomplete, so disposing it rolls back the enlisted work.
			transaction.Complete();

			var applyCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, applyResponse);
			return Created(applyResponse.RedirectUrl, applyCollection);
		}
		catch (Exception ex)
		{
			// The using scope is disposed before this catch runs, so a failed apply has already
			// abandoned its transaction when the error is returned.
			return EndpointError(ex, "Could not create next-layer C4 draft", "ApplyNextLayer");
		}
	}
}
