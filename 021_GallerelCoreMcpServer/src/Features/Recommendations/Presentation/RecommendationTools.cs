/*
 * Exposes two read-only MCP tools that rank Templates and Snippets for a context; they differ only
 * in the document type they pass to the recommendation service. Both replace a null context with
 * one whose subject references are all null and run the call through Guard, which logs a failure
 * and rethrows it as a generic error naming the operation. The class-level authorization policy
 * applies to both tools.
 */
using System.ComponentModel;
using Microsoft.AspNetCore.Authorization;
using ModelContextProtocol.Server;
using Gallerel.Core.McpServer.Features.Recommendations.Application;
using Gallerel.Core.McpServer.Tools;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Core.McpServer.Features.Recommendations.Presentation;

/// <summary>
/// Presentation adapter for the MCP recommendation tools.
/// They provide a parameterized ranking ("which of my Templates fits this?"), which is a Tool by definition.
/// </summary>
[Authorize(Policy = "Policy.Repository.Read")]
[McpToolGroup("documentation")]
internal sealed class RecommendationTools
{
	private readonly IRecommendationToolService _service;
	private readonly ILogger<RecommendationTools> _logger;

	public RecommendationTools(IRecommendationToolService service, ILogger<RecommendationTools> logger)
	{
		_service = service;
		_logger = logger;
	}

	/// <summary>
	/// The document type is fixed by the tool, so callers choose only the context and take; take is
	/// forwarded as given, leaving the stated 1-25 range to the service.
	/// </summary>
	[McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
	[Description(
		"Ranks the Templates that fit a context: a Resource (resourceId), a C4 diagram (c4DiagramId) or one of "
		+ "its nodes (+ c4NodeId), an existing article (articleSlug), free text, or any combination. Deterministic: "
		+ "shared tags, component type/category/application names, title words, usage and recency, each returned "
		+ "as a reason. Pick from the list; nothing here calls a model.")]
	public Task<object> RecommendTemplates(
		[Description("The context: { resourceId?, c4DiagramId?, c4NodeId?, articleSlug?, text? }")] RecommendationContextDto context,
		[Description("How many candidates, 1-25 (default 10)")] int? take = null,
		CancellationToken ct = default)
		=> Guard(() => _service.RecommendAsync(ArticleDocumentType.Template, context ?? new RecommendationContextDto(), take, ct), "recommend templates");

	[McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
	[Description(
		"Ranks the Snippets that fit a context: a Resource (resourceId), a C4 diagram (c4DiagramId) or one of its "
		+ "nodes (+ c4NodeId), an existing article (articleSlug), free text, or any combination. Deterministic, "
		+ "with a reason per signal. Use to find reusable text before writing new sections. Pick from the list; "
		+ "nothing here calls a model.")]
	public Task<object> RecommendSnippets(
		[Description("The context: { resourceId?, c4DiagramId?, c4NodeId?, articleSlug?, text? }")] RecommendationContextDto context,
		[Description("How many candidates, 1-25 (default 10)")] int? take = null,
		CancellationToken ct = default)
		=> Guard(() => _service.RecommendAsync(ArticleDocumentType.Snippet, context ?? new RecommendationContextDto(), take, ct), "recommend snippets");

	private async Task<object> Guard(Func<Task<object>> action, string operation)
	{
		try
		{
			// Awaiting inside the try makes faults of the returned task, not just synchronous
			// throws, reach the catch below.
			return await action();
		}
		catch (Exception exception) when (exception is not OperationCanceledException)
		{
			// Cancellation is excluded by the filter and propagates as is; other exceptions are
			// logged in full here, while the rethrown one carries only the operation name.
			_logger.LogError(exception, "Failed to {Operation}", operation);
			throw new InvalidOperationException($"Failed to {operation}. Please try again.");
		}
	}
}
