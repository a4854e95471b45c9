/*
 * Turns an analysed environment model and a generation request into a run plan of documents to
 * render, with warnings for anything the request names that the model lacks. Plan drives
 * everything. It first renders one Integration Article for each definition that has at least one
 * known route. It then derives an application scope from those routes and the diagram
 * applications, and renders Entry Point, application overview and Building Block documents from
 * that scope. ResolveIntegrationKeys is meant to run on the definitions beforehand, so Plan finds
 * stable keys on them and only falls back to UniqueSlug for definitions still unkeyed. The
 * remaining helpers are lookups, parsers and slug builders over the same model.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.BizTalk.Articles;
using Gallerel.Libraries.Core.BizTalk.Articles.Rendering;
using Gallerel.Libraries.Core.BizTalk.Articles.Routing;
using Gallerel.Libraries.Model.Config;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services.BizTalkArticles;

/// <summary>
/// Plans what to generate from a BizTalk environment analysis and the operator's request -
/// pure, so it is unit-testable.
///
/// It works one level above the per-artifact renderers: it selects the Integration Article
/// units (each the union of one or more routes), assigns each a stable generation key,
/// gathers every artifact the units name and derives the otherwise unnamed slugs.
/// </summary>
public static class BizTalkArticleRunPlanner
{
	/// <param name="diagramApplicationNames">
	/// Applications whose own BizTalk Application Article (diagram) should be included, in
	/// addition to the scope derived from the selected routes.
	/// </param>
	/// <remarks>
	/// <paramref name="routes"/> and <paramref name="references"/> may be null to keep
	/// call sites and tests simple: when null the same route set and an empty document
	/// reference source are derived from the request.
	/// </remarks>
	public static BizTalkArticleRunPlan Plan(
		BizTalkEnvironmentModel model,
		BizTalkRouteIndex? routes,
		BizTalkArticleGenerationRequest request,
		IReadOnlyCollection<string> diagramApplicationNames,
		IBizTalkDocumentReferences? references,
		IReadOnlyDictionary<string, BizTalkApplicationSystemMapping>? systemsByApplication = null)
	{
		// Only model and request are required; every other input gets a fallback below, so these
		// two are the only arguments that throw.
		ArgumentNullException.ThrowIfNull(model);
		ArgumentNullException.ThrowIfNull(request);

		// A null route index is resolved from the model using the request's loopback setting. Null
		// references become an empty source, and a null system map becomes an empty
		// case-insensitive dictionary, so later code never null-checks them.
		routes ??= BizTalkRouteResolver.Resolve(model, request.FollowTransportLoopbacks);
		references ??= NoBizTalkDocumentReferences.Instance;
		systemsByApplication ??= new Dictionary<string, BizTalkApplicationSystemMapping>(StringComparer.OrdinalIgnoreCase);
		var options = RenderOptions(request);
		var plan = new BizTalkArticleRunPlan();

		// The routes behind the Integration Articles select the application scope first -
		// every downstream artifact set is derived from this scope, so one place decides
		// "which applications does this run touch".
		var unitRoutes = new List<BizTalkRouteModel>();
		// Keys that definitions already carry are reserved up front, case-insensitively. This
		// stops a slug generated for an unkeyed definition early in the list from claiming a key
		// that a later definition owns. Example: if the second definition carries "orders" and the
		// first is unkeyed with a title slug of "orders", the first gets "orders-2".
		var taken = new HashSet<string>(
			(request.IntegrationArticles ?? [])
			.Where(d => !string.IsNullOrEmpty(d?.GenerationKeyName))
			.Select(d => d.GenerationKeyName!),
			StringComparer.OrdinalIgnoreCase);
		foreach (var definition in request.IntegrationArticles ?? [])
		{
			// Title and integration key are trimmed, a blank key becomes null, and the pattern
			// falls back through EffectivePattern to the run default.
			var selection = new BizTalkIntegrationSelection
			{
				Title = (definition.Title ?? string.Empty).Trim(),
				IntegrationKey = string.IsNullOrWhiteSpace(definition.IntegrationKey)
					? null
					: definition.IntegrationKey!.Trim(),
				IntegrationKeyPattern = EffectivePattern(definition.IntegrationKeyPattern, request.IntegrationKeyPattern)
			};

			var unknownRouteIds = new List<string>();
			var chosen = new List<BizTalkRouteModel>();
			// Blank ids are dropped and repeats collapsed with an ordinal, case-sensitive
			// comparison, so ids that differ only by case are looked up separately.
			foreach (var routeId in (definition.RouteIds ?? [])
				.Where(id => !string.IsNullOrWhiteSpace(id))
				.Distinct(StringComparer.Ordinal))
			{
				var route = routes.Find(routeId);
				// An id the index no longer knows does not fail the unit. It is set aside and
				// attached to the planned document after rendering.
				if (route == null)
				{
					unknownRouteIds.Add(routeId);
					continue;
				}

				selection.RouteIds.Add(routeId);
				chosen.Add(route);
				// unitRoutes gathers routes across all units and repeats a route that two units
				// share. It feeds the application scope and ArtifactsUsedBy, whose seen set
				// absorbs the repeats.
				unitRoutes.Add(route);
			}

			// A unit with no known route produces no document and no generated key; only its
			// warning remains. A key it carried stays reserved in taken.
			if (selection.RouteIds.Count == 0)
			{
				plan.Warnings.Add($"'{selection.Title}' names no route the BizTalk group still has; it is skipped.");
				continue;
			}

			// A carried key is used verbatim. Otherwise the title slug is made unique against
			// taken, which UniqueSlug also updates so later units cannot reuse it.
			var generationKey = string.IsNullOrEmpty(definition.GenerationKeyName)
				? UniqueSlug(IntegrationSlug(selection), taken)
				: definition.GenerationKeyName!;
			// The systems of an Integration Article come only from the applications its own routes
			// touch, not from the whole run.
			var systems = BizTalkApplicationSystemMapping.Of(
				BizTalkRouteIndex.ApplicationsTouchedBy(chosen), systemsByApplication);

			var document = BizTalkIntegrationRenderer.Render(
				model, routes, selection, generationKey, options, references, systems);
			var planned = new BizTalkPlannedDocument(document, generationKey)
			{
				Definition = definition,
				Selection = selection,
				Systems = systems
			};
			// Unknown ids go on the document rather than into the warning list, because the unit
			// still rendered from its other routes.
			planned.UnknownRouteIds.AddRange(unknownRouteIds);
			plan.Integrations.Add(planned);
		}

		// Diagram application names are trimmed but never checked against the model. They widen
		// the scope but produce no warnings.
		var diagramApps = (diagramApplicationNames ?? Array.Empty<string>())
			.Where(name => !string.IsNullOrWhiteSpace(name))
			.Select(name => name.Trim())
			.ToList();

		var integrationScope = BizTalkRouteIndex.ApplicationsTouchedBy(unitRoutes);
		// defaultScope is what the entry-point and overview passes use when the request names no
		// applications. Example: integration scope ["Sales"] with diagram names ["sales",
		// "Billing"] keeps "Sales", drops "sales" as a case-insensitive duplicate, and sorts
		// ordinally to ["Billing", "Sales"].
		var defaultScope = integrationScope
			.Concat(diagramApps)
			.Distinct(StringComparer.OrdinalIgnoreCase)
			.OrderBy(name => name, StringComparer.Ordinal)
			.ToList();

		// When entry points are switched off, the empty list also keeps their receive ports out of
		// ArtifactsUsedBy.
		var entryPointReceivePorts = request.EntryPointArticles
			? EntryPointScope(model, request, defaultScope, plan.Warnings)
			: new List<BizTalkReceivePortModel>();

		// A port without an application name still gets an Entry Point Article but contributes no
		// application.
		var entryPointApplications = entryPointReceivePorts
			.Select(port => port.ApplicationName)
			.Where(name => !string.IsNullOrEmpty(name))
			.ToList();

		var overviewApplications = request.ApplicationOverviewArticles
			? OtherArticleScope(model, request.ApplicationOverviewApplicationNames, defaultScope, plan.Warnings)
			: new List<string>();

		// ApplicationsTouched holds only applications that some article actually covers. Diagram
		// applications join only in ApplicationScope below, so the two lists differ exactly by the
		// diagram-only applications.
		plan.ApplicationsTouched.AddRange(integrationScope
			.Concat(entryPointApplications)
			.Concat(overviewApplications)
			.Distinct(StringComparer.OrdinalIgnoreCase)
			.OrderBy(name => name, StringComparer.Ordinal));

		// ApplicationScope must be complete before the building-block step, because the
		// all-artifacts rule reads it.
		plan.ApplicationScope.AddRange(plan.ApplicationsTouched
			.Concat(diagramApps)
			.Distinct(StringComparer.OrdinalIgnoreCase)
			.OrderBy(name => name, StringComparer.Ordinal));

		foreach (var port in entryPointReceivePorts)
		{
			var document = BizTalkEntryPointRenderer.Render(model, routes, port.Name, options, references);
			// Ports arrive already deduplicated by name from EntryPointScope, and the slug is
			// derived from the port name alone.
			plan.EntryPoints.Add(new BizTalkPlannedDocument(document, EntryPointSlug(port.Name))
			{
				ReceivePortName = port.Name,
				ApplicationName = port.ApplicationName
			});
		}

		foreach (var application in overviewApplications)
		{
			// Each overview's system mapping covers only its own application.
			var systems = BizTalkApplicationSystemMapping.Of(new[] { application }, systemsByApplication);
			var document = BizTalkApplicationOverviewRenderer.Render(
				model, routes, application, options, references, systems);
			plan.ApplicationOverviews.Add(new BizTalkPlannedDocument(document, ApplicationSlug(application))
			{
				ApplicationName = application,
				Systems = systems
			});
		}

		// Building blocks follow one of two rules: every artifact of ApplicationScope, or only
		// what the selected routes and entry ports reach. Explicitly named blocks are appended
		// after either set, so on a duplicate the derived entry and its application win in
		// PlanBuildingBlocks.
		var artifacts = request.BuildingBlocksForAllArtifacts
			? ArtifactsOfApplications(model, plan.ApplicationScope)
			: ArtifactsUsedBy(model, unitRoutes, entryPointReceivePorts);
		PlanBuildingBlocks(model, routes, artifacts.Concat(NamedArtifacts(model, request.BuildingBlocks, plan.Warnings)), options, references, plan);

		return plan;
	}

	private static void PlanBuildingBlocks(
		BizTalkEnvironmentModel model,
		BizTalkRouteIndex routes,
		IEnumerable<(BizTalkBuildingBlockKind Kind, string Name, string Application)> artifacts,
		BizTalkRenderOptions options,
		IBizTalkDocumentReferences references,
		BizTalkArticleRunPlan plan)
	{
		// The grouping key, kind type code plus ":" plus name compared case-insensitively, is the
		// same key the collectors use. First keeps the earliest occurrence. The result is ordered
		// by kind enum value, then ordinal name, giving a stable document order across runs.
		foreach (var entry in artifacts.GroupBy(
				item => BizTalkGenerationKeys.TypeCode(item.Kind) + ":" + item.Name, StringComparer.OrdinalIgnoreCase)
			.Select(group => group.First())
			.OrderBy(entry => entry.Kind)
			.ThenBy(entry => entry.Name, StringComparer.Ordinal))
		{
			var (kind, name, application) = entry;
			// Each block is rendered and slugged by its canonical name, which is the full name
			// where the model has one.
			var document = BizTalkBuildingBlockRenderer.Render(model, routes, kind, name, options, references);
			plan.BuildingBlocks.Add(new BizTalkPlannedDocument(document, BuildingBlockSlug(kind, name))
			{
				BlockKind = kind,
				ArtifactName = name,
				ApplicationName = application
			});
		}
	}

	/// <summary>
	/// The Entry Point Article scope: the named Receive Ports when given, otherwise every
	/// Receive Port of the named or defaulted applications.
	/// </summary>
	private static List<BizTalkReceivePortModel> EntryPointScope(
		BizTalkEnvironmentModel model,
		BizTalkArticleGenerationRequest request,
		IReadOnlyList<string> defaultScope,
		List<string> warnings)
	{
		// Port names are trimmed, blank ones dropped and duplicates collapsed case-insensitively
		// before any lookup.
		var names = (request.EntryPointReceivePortNames ?? new List<string>())
			.Where(name => !string.IsNullOrWhiteSpace(name))
			.Select(name => name.Trim())
			.Distinct(StringComparer.OrdinalIgnoreCase)
			.ToList();

		IEnumerable<BizTalkReceivePortModel> ports;
		// Explicit port names take precedence; when any are given, EntryPointApplicationNames and
		// the default scope are ignored entirely.
		if (names.Count > 0)
		{
			// Each unknown port name warns once, because names were already deduplicated.
			foreach (var unknown in names.Where(name => !model.ReceivePorts.Any(
				p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))))
			{
				warnings.Add($"Receive port '{unknown}' is not in the BizTalk group; no Entry Point Article was produced for it.");
			}

			// Matching is case-insensitive, and the result keeps the model's own casing of the
			// port name.
			ports = model.ReceivePorts.Where(p => names.Contains(p.Name, StringComparer.OrdinalIgnoreCase));
		}
		else
		{
			// Without port names, the applications come from OtherArticleScope, named or
			// defaulted. Ports that belong to no application are never included.
			var applications = OtherArticleScope(model, request.EntryPointApplicationNames, defaultScope, warnings);
			var wanted = new HashSet<string>(applications, StringComparer.OrdinalIgnoreCase);
			ports = model.ReceivePorts.Where(p => p.ApplicationName != null && wanted.Contains(p.ApplicationName));
		}

		// Ports whose names match case-insensitively, for example in two applications, collapse to
		// the first in model order. The entry-point slug and render depend on the name alone.
		return ports
			.GroupBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
			.Select(group => group.First())
			.OrderBy(p => p.Name, StringComparer.Ordinal)
			.ToList();
	}

	/// <summary>
	/// The by-name Building Blocks explicitly added for a run, as (kind, name, application) -
	/// each reference being a type:name pair. An unparsable reference or one naming nothing
	/// the group still has is skipped with a warning, never a silently missing document.
	/// </summary>
	private static IEnumerable<(BizTalkBuildingBlockKind Kind, string Name, string Application)> NamedArtifacts(
		BizTalkEnvironmentModel model,
		IEnumerable<string> references,
		List<string> warnings)
	{
		var result = new List<(BizTalkBuildingBlockKind, string, string)>();
		// A null reference list behaves like an empty one; each reference is trimmed before
		// parsing.
		foreach (var reference in (references ?? Array.Empty<string>())
			.Where(r => !string.IsNullOrWhiteSpace(r))
			.Select(r => r.Trim()))
		{
			// A parse failure and a lookup miss produce the same warning, quoting the trimmed
			// reference text.
			var found = TryParseArtifact(reference, out var kind, out var name)
				? FindArtifact(model, kind!.Value, name!)
				: null;
			if (found == null)
			{
				warnings.Add($"Building Block '{reference}' names no artifact of the BizTalk group; it was not produced.");
				continue;
			}

			result.Add(found.Value);
		}
		return result;
	}

	/// <summary>
	/// Parses a named artifact reference in the "type:name" form.
	/// </summary>
	public static bool TryParseArtifact(string? reference, out BizTalkBuildingBlockKind? kind, out string? name)
	{
		// Only the first colon splits, so the name part may itself contain colons. Traces: null
		// gives -1 and no kind; ":x" gives 0 and no kind; "t:" has its colon at the last index, so
		// the name is null. All three return false. The kind also depends on KindOfTypeCode
		// recognising the text before the colon.
		var separator = (reference ?? string.Empty).IndexOf(':', StringComparison.Ordinal);
		kind = separator > 0 ? BizTalkGenerationKeys.KindOfTypeCode(reference![..separator]) : null;
		name = kind != null && separator < reference!.Length - 1 ? reference[(separator + 1)..] : null;
		return kind != null && name != null;
	}

	/// <summary>The orchestration a route's subscriber reference points at.</summary>
	private static BizTalkOrchestrationModel? SubscribedOrchestration(
		BizTalkEnvironmentModel model,
		BizTalkRouteModel route)
	{
		// The full name is preferred; when the route records none, the short subscriber name is
		// tried as a full name first.
		var fullName = route.SubscriberFullName ?? route.SubscriberName;
		var match = model.Orchestrations
			.FirstOrDefault(o => string.Equals(o.FullName, fullName, StringComparison.OrdinalIgnoreCase));
		if (match != null)
		{
			return match;
		}

		// The short-name fallback is accepted only when it is unambiguous. Take(2) stops at a
		// second match, and two matches give null rather than a guess.
		var byName = model.Orchestrations
			.Where(o => string.Equals(o.Name, route.SubscriberName, StringComparison.OrdinalIgnoreCase))
			.Take(2)
			.ToList();
		return byName.Count == 1 ? byName[0] : null;
	}

	/// <summary>Finds one BizTalk group artifact by its generation key type-name pair.</summary>
	private static (BizTalkBuildingBlockKind Kind, string Name, string Application)? FindArtifact(
		BizTalkEnvironmentModel model,
		BizTalkBuildingBlockKind kind,
		string name)
	{
		// Ports are matched by name only, orchestrations and pipelines by full or short name, and
		// maps by full name only. The first match wins. The returned name is the same canonical
		// form (full name, else name) the other collectors use, so deduplication in
		// PlanBuildingBlocks lines up. System pipelines are never found, so naming one yields a
		// warning.
		return kind switch
		{
			BizTalkBuildingBlockKind.ReceivePort => model.ReceivePorts
				.Where(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
				.Select(p => ((BizTalkBuildingBlockKind, string, string)?)(kind, p.Name, p.ApplicationName ?? string.Empty))
				.FirstOrDefault(),
			BizTalkBuildingBlockKind.SendPort => model.SendPorts
				.Where(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
				.Select(p => ((BizTalkBuildingBlockKind, string, string)?)(kind, p.Name, p.ApplicationName ?? string.Empty))
				.FirstOrDefault(),
			BizTalkBuildingBlockKind.Orchestration => model.Orchestrations
				.Where(o => string.Equals(o.FullName, name, StringComparison.OrdinalIgnoreCase)
					|| string.Equals(o.Name, name, StringComparison.OrdinalIgnoreCase))
				.Select(o => ((BizTalkBuildingBlockKind, string, string)?)(kind, o.FullName ?? o.Name, o.ApplicationName ?? string.Empty))
				.FirstOrDefault(),
			BizTalkBuildingBlockKind.Pipeline => model.Pipelines
				.Where(p => !IsSystemPipeline(p)
					&& (string.Equals(p.FullName, name, StringComparison.OrdinalIgnoreCase)
					|| string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)))
				.Select(p => ((BizTalkBuildingBlockKind, string, string)?)(kind, p.FullName ?? p.Name, p.ApplicationName ?? string.Empty))
				.FirstOrDefault(),
			BizTalkBuildingBlockKind.Map => model.Maps
				.Where(m => string.Equals(m.FullName, name, StringComparison.OrdinalIgnoreCase))
				.Select(m => ((BizTalkBuildingBlockKind, string, string)?)(kind, m.FullName, m.ApplicationName ?? string.Empty))
				.FirstOrDefault(),
			_ => null
		};
	}

	/// <summary>
	/// The effective integration-key pattern of a unit: its own override, else the run
	/// default, else the Gallerel default - trimmed, never empty.
	/// </summary>
	public static string EffectivePattern(string? definitionPattern, string? runPattern)
	{
		// Precedence is the definition, then the run, then the fixed default. A whitespace-only
		// pattern counts as absent at both levels.
		if (!string.IsNullOrWhiteSpace(definitionPattern))
		{
			return definitionPattern.Trim();
		}
		if (!string.IsNullOrWhiteSpace(runPattern))
		{
			return runPattern.Trim();
		}
		// The built-in fallback, returned as is, so the result is never empty.
		return "^(?i)([a-z]{1,4}[-_ ]?\\d{3,4}[a-z]?)";
	}

	/// <summary>The render options of a request (the orchestration flowchart follows the design toggle).</summary>
	public static BizTalkRenderOptions RenderOptions(BizTalkArticleGenerationRequest request)
		=> new()
		{
			IncludePipelineStages = request.IncludePipelineStages,
			IncludeConfiguration = request.IncludePipelineConfiguration,
			FollowTransportLoopbacks = request.FollowTransportLoopbacks,
			OrchestrationDesign = request.OrchestrationDesign
		};

	/// <summary>
	/// Slug for a node of the per-Integration-Article group (routes, envelopes, orchestrations,
	/// maps, pipelines, locations), derived from how the article is named - its title, else
	/// the selected integration key, else a neutral fallback - so each Integration
	/// Article gets descriptive node paths.
	/// </summary>
	public static string IntegrationSlug(BizTalkIntegrationSelection selection)
	{
		// The normalized title is tested, not the raw one, so a title that normalizes to nothing
		// falls through to the integration key.
		var source = ArticleSlugHelper.Normalize(selection.Title);
		if (string.IsNullOrEmpty(source))
		{
			source = ArticleSlugHelper.Normalize(selection.IntegrationKey);
		}
		// The "integration" fallback keeps the slug non-empty; uniqueness is left to the callers'
		// suffixing.
		return string.IsNullOrEmpty(source) ? "integration" : source;
	}

	/// <summary>
	/// Resolves the generation key of every definition beneath <paramref name="environmentKey"/>:
	/// definitions carrying a key (the re-run contract) keep it; the rest adopt the key of a
	/// stored article of the same environment whose last rendered title matches and whose key
	/// no other definition holds (live articles are considered before deleted ones) - that is how
	/// a new definition takes over the generation key (and slot token) of an earlier article -
	/// and otherwise get a fresh key from the title slug.
	/// </summary>
	public static void ResolveIntegrationKeys(
		string environmentKey,
		IEnumerable<BizTalkIntegrationArticleDefinition> definitions,
		IEnumerable<Article> stored)
	{
		// The prefix is the environment's integration key with an empty name. A stored key
		// qualifies only if it starts with this prefix and has a non-empty remainder, and that
		// remainder is the per-definition key name.
		var prefix = BizTalkGenerationKeys.Integration(environmentKey, string.Empty);
		// Candidates are ordered live before deleted, then by ordinal key, so adoption is
		// deterministic and prefers a live article when titles tie.
		var candidates = (stored ?? Array.Empty<Article>())
			.Where(article => article?.GenerationKey != null
				&& article.GenerationKey.StartsWith(prefix, StringComparison.Ordinal)
				&& article.GenerationKey.Length > prefix.Length)
			.Select(article => (Key: article.GenerationKey.Substring(prefix.Length), Title: GenerationTitle(article), article.IsDeleted))
			.OrderBy(entry => entry.IsDeleted)
			.ThenBy(entry => entry.Key, StringComparer.Ordinal)
			.ToList();

		// OfType drops null entries, so later steps can read definition members without null
		// checks.
		var all = (definitions ?? Array.Empty<BizTalkIntegrationArticleDefinition>()).OfType<BizTalkIntegrationArticleDefinition>().ToList();
		// Keys already carried are reserved before either pass, so neither adoption nor fresh
		// slugs can take them.
		var taken = new HashSet<string>(all.Where(d => !string.IsNullOrEmpty(d.GenerationKeyName))
			.Select(d => d.GenerationKeyName!), StringComparer.OrdinalIgnoreCase);

		// First pass: adopt the key of a stored article with the same title.
		foreach (var definition in all.Where(d => string.IsNullOrEmpty(d.GenerationKeyName)))
		{
			// Adoption runs to completion before any fresh slug is made, so a new slug cannot take
			// a key that a matching stored article would have handed over.
			var title = (definition.Title ?? string.Empty).Trim();
			// The comparison is a case-insensitive match on the last rendered title. Stored
			// articles with no title never match, not even an untitled definition. Example: a live
			// "orders" and a deleted "orders-2", both titled Orders, go to two unkeyed Orders
			// definitions in that order.
			var adopted = candidates
				.Where(entry => string.Equals(entry.Title, title, StringComparison.OrdinalIgnoreCase) && !taken.Contains(entry.Key))
				.Select(entry => entry.Key)
				.FirstOrDefault();
			if (adopted != null)
			{
				definition.GenerationKeyName = adopted;
				taken.Add(adopted);
			}
		}

		// Second pass: no adoption - a fresh key from the title slug.
		foreach (var definition in all.Where(d => string.IsNullOrEmpty(d.GenerationKeyName)))
		{
			var selection = new BizTalkIntegrationSelection
			{
				Title = (definition.Title ?? string.Empty).Trim(),
				IntegrationKey = string.IsNullOrWhiteSpace(definition.IntegrationKey) ? null : definition.IntegrationKey!.Trim()
			};
			var slug = IntegrationSlug(selection);
			var key = slug;
			var suffix = 2;
			// This is the same suffix scheme as UniqueSlug: the bare slug, then -2, -3 and so on.
			// Example: with "orders" and "orders-2" taken, the result is "orders-3".
			while (taken.Contains(key))
			{
				key = slug + "-" + suffix.ToString(CultureInfo.InvariantCulture);
				suffix++;
			}
			// The key is written back onto the definition, so a later Plan call uses it verbatim
			// instead of generating one.
			definition.GenerationKeyName = key;
			taken.Add(key);
		}
	}

	/// <summary>
	/// The title an Integration Article was last rendered with - the title of its stored
	/// generation definition. It can differ from the current root node name when an
	/// operator renames an article in the Documentation tree;
	/// <see cref="ResolveIntegrationKeys"/> keys on this last rendered title.
	/// </summary>
	public static string? GenerationTitle(Article article)
	{
		var generated = BizTalkIntegrationGenerationDefinition.Parse(article?.GenerationDefinition);
		// A blank stored title is reported as null, so that article can never be adopted by title.
		return string.IsNullOrWhiteSpace(generated?.Title) ? null : generated!.Title!.Trim();
	}

	/// <summary>The globally unique slug of one Building Block.</summary>
	public static string BuildingBlockSlug(BizTalkBuildingBlockKind kind, string artifactName)
		=> "bb-" + BizTalkGenerationKeys.TypeCode(kind) + "-" + ArticleSlugHelper.Normalize(artifactName);

	/// <summary>The globally unique slug of one Entry Point Article.</summary>
	public static string EntryPointSlug(string receivePortName)
		=> "entry-" + ArticleSlugHelper.Normalize(receivePortName);

	/// <summary>The globally unique slug of one BizTalk Application Article.</summary>
	public static string ApplicationSlug(string applicationName)
		=> "app-" + ArticleSlugHelper.Normalize(applicationName);

	/// <summary>
	/// The non-Integration-Article scope shared by the entry-point and application-overview
	/// passes: names the operator gave are checked against the group (unknown ones warn);
	/// names not given default to the same defaultScope as the Integration-Article pass.
	/// </summary>
	private static List<string> OtherArticleScope(
		BizTalkEnvironmentModel model,
		IEnumerable<string>? requested,
		IReadOnlyList<string> defaultScope,
		List<string> warnings)
	{
		// Names are normalized the same way as the entry-point port names: trimmed, blank ones
		// dropped, deduplicated case-insensitively.
		var names = (requested ?? Array.Empty<string>())
			.Where(name => !string.IsNullOrWhiteSpace(name))
			.Select(name => name.Trim())
			.Distinct(StringComparer.OrdinalIgnoreCase)
			.ToList();
		// With no names requested, the caller gets its own copy of defaultScope, which needs no
		// validation because it comes from routes and diagram names.
		if (names.Count == 0)
		{
			return defaultScope.ToList();
		}

		var scope = new List<string>();
		foreach (var name in names)
		{
			// An application counts as present if it is listed in model.Applications or if some
			// receive port claims it, so an application seen only through its ports is still
			// accepted.
			var application = model.Applications.FirstOrDefault(
				a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase));
			if (application == null
				&& !model.ReceivePorts.Any(p => string.Equals(p.ApplicationName, name, StringComparison.OrdinalIgnoreCase)))
			{
				warnings.Add($"Application '{name}' is not in the BizTalk group; no Article was produced for it.");
				continue;
			}

			// The model's casing is used when the application is listed; otherwise the requested
			// text is kept.
			scope.Add(application?.Name ?? name);
		}

		return scope.OrderBy(name => name, StringComparer.Ordinal).ToList();
	}

	/// <summary>Keeps the slug unique within the run, suffixing on collision.</summary>
	private static string UniqueSlug(string slug, HashSet<string> used)
	{
		var candidate = slug;
		var suffix = 2;
		// HashSet.Add both tests and reserves, so the loop stops at the first free candidate and
		// leaves it taken. Example: "orders" already used returns "orders-2", now reserved.
		while (!used.Add(candidate))
		{
			candidate = slug + "-" + suffix.ToString(CultureInfo.InvariantCulture);
			suffix++;
		}
		return candidate;
	}

	/// <summary>
	/// Every artifact the selected routes reach: each route's subscriber (an orchestration, a
	/// send port or the send ports of a send port group) and its existing source Receive Ports,
	/// plus each Entry Point Article's Receive Port - together with the pipelines and maps of
	/// those ports.
	///
	/// Document types and correlation sets are deliberately not Building Block kinds.
	/// </summary>
	private static IEnumerable<(BizTalkBuildingBlockKind Kind, string Name, string Application)> ArtifactsUsedBy(
		BizTalkEnvironmentModel model,
		IEnumerable<BizTalkRouteModel> routes,
		IEnumerable<BizTalkReceivePortModel> entryPointReceivePorts)
	{
		// seen is shared across routes and entry ports and uses the same case-insensitive
		// type-code key as PlanBuildingBlocks, so each artifact is listed once.
		var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		var result = new List<(BizTalkBuildingBlockKind Kind, string Name, string Application)>();
		void addArtifact(BizTalkBuildingBlockKind kind, string name, string? application)
		{
			// Empty names are ignored, so an artifact with a missing name never yields a block.
			if (!string.IsNullOrEmpty(name) && seen.Add(BizTalkGenerationKeys.TypeCode(kind) + ":" + name))
			{
				result.Add((kind, name, application ?? string.Empty));
			}
		}

		void visitPort(string name)
		{
			// A Receive Port is found by name; the first port of that name is taken.
			var port = model.ReceivePorts.FirstOrDefault(
				p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
			if (port == null)
			{
				return;
			}

			addArtifact(BizTalkBuildingBlockKind.ReceivePort, port.Name, port.ApplicationName);
			// Every location contributes both its receive and send pipeline, and the port's
			// inbound and outbound maps are all added.
			foreach (var location in port.Locations)
			{
				addPipeline(location.ReceivePipelineName);
				addPipeline(location.SendPipelineName);
			}
			foreach (var map in port.InboundMaps.Concat(port.OutboundMaps))
			{
				addMap(map.MapFullName);
			}
		}

		void visitSendPort(string name)
		{
			var port = model.SendPorts.FirstOrDefault(
				p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
			if (port == null)
			{
				return;
			}

			addArtifact(BizTalkBuildingBlockKind.SendPort, port.Name, port.ApplicationName);
			// A send port contributes both pipelines and all its maps, just as a receive port
			// does.
			addPipeline(port.SendPipelineName);
			addPipeline(port.ReceivePipelineName);
			foreach (var map in port.OutboundMaps.Concat(port.InboundMaps))
			{
				addMap(map.MapFullName);
			}
		}

		void addPipeline(string? fullName)
		{
			// Pipelines resolve through FindPipeline; unresolved or system pipelines add nothing.
			var pipeline = BizTalkBuildingBlockRenderer.FindPipeline(model, fullName);
			if (pipeline != null && !IsSystemPipeline(pipeline))
			{
				addArtifact(BizTalkBuildingBlockKind.Pipeline, pipeline.FullName ?? pipeline.Name, pipeline.ApplicationName);
			}
		}

		void addMap(string? fullName)
		{
			// Maps match by full name only; an unknown map name is ignored without a warning.
			var map = model.Maps.FirstOrDefault(m => string.Equals(m.FullName, fullName, StringComparison.OrdinalIgnoreCase));
			if (map != null)
			{
				addArtifact(BizTalkBuildingBlockKind.Map, map.FullName, map.ApplicationName);
			}
		}

		foreach (var route in routes)
		{
			// Each route contributes its subscriber first, then its source receive ports.
			switch (route.SubscriberKind)
			{
				case BizTalkRouteSubscriberKind.Orchestration:
					// An orchestration subscriber adds only itself; its own ports, pipelines and
					// maps are not followed here.
					var orchestration = SubscribedOrchestration(model, route);
					if (orchestration != null)
					{
						addArtifact(BizTalkBuildingBlockKind.Orchestration, orchestration.FullName ?? orchestration.Name, orchestration.ApplicationName);
					}
					break;
				case BizTalkRouteSubscriberKind.SendPort:
					visitSendPort(route.SubscriberName);
					break;
				case BizTalkRouteSubscriberKind.SendPortGroup:
					// A group is resolved by name and its members visited as send ports; a missing
					// group adds nothing.
					var group = model.SendPortGroups.FirstOrDefault(
						g => string.Equals(g.Name, route.SubscriberName, StringComparison.OrdinalIgnoreCase));
					foreach (var member in group?.SendPortNames ?? new List<string>())
					{
						visitSendPort(member);
					}
					break;
			}

			// Only sources flagged as existing are visited; visitPort also skips names the model
			// lacks.
			foreach (var source in route.Sources.Where(s => s.Exists))
			{
				visitPort(source.ReceivePortName);
			}
		}

		// Entry ports are visited after the routes; the seen set keeps ports already reached
		// through a route from being added again.
		foreach (var port in entryPointReceivePorts)
		{
			visitPort(port.Name);
		}

		// Sorting by kind, then ordinal name, matches the order PlanBuildingBlocks applies.
		return result
			.OrderBy(entry => entry.Kind)
			.ThenBy(entry => entry.Name, StringComparer.Ordinal);
	}

	/// <summary>
	/// Every artifact of the named applications - the "all applications" rule of the wiki
	/// run: a Building Block per Receive Port, Send Port, Orchestration, user Pipeline and
	/// Map of those applications, whether or not any selected route reaches it.
	/// </summary>
	private static IEnumerable<(BizTalkBuildingBlockKind Kind, string Name, string Application)> ArtifactsOfApplications(
		BizTalkEnvironmentModel model,
		IReadOnlyCollection<string> applications)
	{
		// Scope matching is case-insensitive, and an artifact without an application is never in
		// scope.
		var scope = new HashSet<string>(applications, StringComparer.OrdinalIgnoreCase);
		bool inScope(string? application) => application != null && scope.Contains(application);

		// Each of the five kinds is listed under its canonical name (full name where present), the
		// same form FindArtifact and ArtifactsUsedBy produce.
		var result = model.ReceivePorts.Where(p => inScope(p.ApplicationName))
			.Select(p => (BizTalkBuildingBlockKind.ReceivePort, p.Name, p.ApplicationName ?? string.Empty))
			.Concat(model.SendPorts.Where(p => inScope(p.ApplicationName))
				.Select(p => (BizTalkBuildingBlockKind.SendPort, p.Name, p.ApplicationName ?? string.Empty)))
			.Concat(model.Orchestrations.Where(o => inScope(o.ApplicationName))
				.Select(o => (BizTalkBuildingBlockKind.Orchestration, o.FullName ?? o.Name, o.ApplicationName ?? string.Empty)))
			.Concat(model.Pipelines.Where(p => inScope(p.ApplicationName) && !IsSystemPipeline(p))
				.Select(p => (BizTalkBuildingBlockKind.Pipeline, p.FullName ?? p.Name, p.ApplicationName ?? string.Empty)))
			.Concat(model.Maps.Where(m => inScope(m.ApplicationName))
				.Select(m => (BizTalkBuildingBlockKind.Map, m.FullName, m.ApplicationName ?? string.Empty)));

		// Empty names are dropped, case-insensitive duplicates keep their first entry, and the
		// ordering matches the other collectors.
		return result
			.Where(entry => !string.IsNullOrEmpty(entry.Item2))
			.GroupBy(entry => BizTalkGenerationKeys.TypeCode(entry.Item1) + ":" + entry.Item2, StringComparer.OrdinalIgnoreCase)
			.Select(group => group.First())
			.OrderBy(entry => entry.Item1)
			.ThenBy(entry => entry.Item2, StringComparer.Ordinal);
	}

	/// <summary>
	/// A system pipeline never gets a Building Block. Detection combines the parser's
	/// system flag with the fixed Microsoft.BizTalk.DefaultPipelines namespace.
	/// </summary>
	private static bool IsSystemPipeline(BizTalkPipelineModel pipeline)
		=> pipeline.IsSystem
			|| (pipeline.FullName ?? pipeline.Name ?? string.Empty)
				.StartsWith("Microsoft.BizTalk.DefaultPipelines.", StringComparison.OrdinalIgnoreCase);
}
