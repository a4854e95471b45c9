/*
 * Builds Markdown for one artifact of an environment model, chosen by kind and name. Render writes
 * a facts section, hashes it into ModelHash, and then appends a generation-info section. Facts
 * dispatches on the kind to a per-kind writer; each writer appends property lists and tables to
 * one shared StringBuilder through the BizTalkMarkdown helpers, and Finish closes the text.
 * IncludeOrFacts lets a larger document either include the artifact's own article by slug or
 * inline the same facts. The route index supplies the subscribers and publishing orchestrations
 * shown for ports and orchestrations.
 */
using Gallerel.Libraries.Core.BizTalk.Articles.Routing;

using System.Text;

namespace Gallerel.Libraries.Core.BizTalk.Articles.Rendering;

/// <summary>
/// Renders the per-artefact documentation: receive port, send port, orchestration, pipeline and map,
/// in two forms each. The standalone form is the whole document, for use without a Gallerel
/// installation; the fragment form is an identity-bearing section the Gallerel target reads out of its
/// snippet (ADR-026, "Standalone, includable and identity") - the same markdown expanded into a known
/// place, so each reads as complete prose and neither duplicates the other.
/// </summary>
public static class BizTalkBuildingBlockRenderer
{
	/// <summary>
	/// Only model must be non-null. Null options and references fall back to defaults. A null route
	/// index is resolved from the model with loopbacks off, whatever
	/// options.FollowTransportLoopbacks says, while a supplied index is used as given.
	/// </summary>
	public static BizTalkRenderedDocument Render(BizTalkEnvironmentModel model, BizTalkRouteIndex routes, BizTalkBuildingBlockKind kind, string artifactName, BizTalkRenderOptions options, IBizTalkDocumentReferences references)
	{
		if (model == null)
		{
			throw new ArgumentNullException(nameof(model));
		}

		options ??= BizTalkRenderOptions.Default;
		references ??= NoBizTalkDocumentReferences.Instance;
		routes ??= BizTalkRouteResolver.Resolve(model, followTransportLoopbacks: false);
		var document = new BizTalkRenderedDocument
		{
			Kind = "BizTalk Building Block",
			GenerationKey = BizTalkGenerationKeys.BuildingBlock(model.EnvironmentKey, kind, artifactName),
			Title = $"{KindLabel(kind)} {artifactName}"
		};

		// Registers this artifact with the document's own sensitive scope. IncludeOrFacts makes
		// the same call on the caller's scope when it inlines facts.
		document.SensitiveScope.AddFacts(model, kind, artifactName);

		// The body first, then the hash over it, then the section describing how it was generated: its
		// own text cannot be part of the hash it reports (see the latest-article composition).
		document.Sections.Add(new BizTalkRenderedSection("biztalk-block-facts", Facts(model, routes, kind, artifactName, options, references)));
		// At this point Sections holds only the facts section, so the hash covers exactly that
		// text and nothing from the generation-info section.
		document.ModelHash = BizTalkRenderedDocument.ComputeModelHash(document.Sections);
		document.Sections.Add(new BizTalkRenderedSection("biztalk-generation-info", GenerationInfo(model, document.ModelHash, options)));
		return document;
	}

	/// <summary>
	/// Shared by the title in Render and the NotFound message. Any value outside the five kinds
	/// throws, so an unknown kind fails before any text is built.
	/// </summary>
	public static string KindLabel(BizTalkBuildingBlockKind kind)
	{
		return kind switch
		{
			BizTalkBuildingBlockKind.ReceivePort => "Receive port",
			BizTalkBuildingBlockKind.SendPort => "Send port",
			BizTalkBuildingBlockKind.Orchestration => "Orchestration",
			BizTalkBuildingBlockKind.Pipeline => "Pipeline",
			BizTalkBuildingBlockKind.Map => "Map",
			_ => throw new ArgumentOutOfRangeException(nameof(kind))
		};
	}

	/// <summary>
	/// The body that interlinks this element into the main document: the snippet include of its own
	/// detail article when one was generated, otherwise the markdown the main document renders for it.
	/// </summary>
	public static string IncludeOrFacts(BizTalkEnvironmentModel model, BizTalkRouteIndex routes, BizTalkBuildingBlockKind kind, string artifactName, BizTalkRenderOptions options, IBizTalkDocumentReferences references, BizTalkSensitiveScope scope)
	{
		// A non-null slug means a detail article exists, so the body is only an include. In that
		// case the scope is left untouched, because the facts live in the other document.
		var slug = references.BuildingBlockSlug(kind, artifactName);
		if (slug != null)
		{
			return BizTalkMarkdown.SnippetInclude(slug);
		}

		// With no detail article to link to, the main document carries the same facts: its markdown maps
		// the values its own scope stored (D14), so - and only so - those facts join its scope.
		scope?.AddFacts(model, kind, artifactName);
		return Facts(model, routes, kind, artifactName, options, references);
	}

	/// <summary>
	/// The markdown describing one receive port, send port, orchestration, pipeline or map: its
	/// properties, the pipeline stages, the configuration and the wiring.
	/// </summary>
	public static string Facts(BizTalkEnvironmentModel model, BizTalkRouteIndex routes, BizTalkBuildingBlockKind kind, string artifactName, BizTalkRenderOptions options, IBizTalkDocumentReferences references)
	{
		var builder = new StringBuilder();

		switch (kind)
		{
			case BizTalkBuildingBlockKind.ReceivePort:
				// Name matching ignores case and the first match in model order wins, so two ports
				// whose names differ only in case resolve to whichever is listed first.
				var receivePort = model.ReceivePorts.FirstOrDefault(p => string.Equals(p.Name, artifactName, StringComparison.OrdinalIgnoreCase));
				if (receivePort == null)
				{
					NotFound(builder, kind, artifactName);
				}
				else
				{
					ReceivePortFacts(builder, model, routes, receivePort, options);
				}
				break;
			case BizTalkBuildingBlockKind.SendPort:
				var sendPort = model.SendPorts.FirstOrDefault(p => string.Equals(p.Name, artifactName, StringComparison.OrdinalIgnoreCase));
				if (sendPort == null)
				{
					NotFound(builder, kind, artifactName);
				}
				else
				{
					SendPortFacts(builder, model, routes, sendPort, options);
				}
				break;
			case BizTalkBuildingBlockKind.Orchestration:
				// An orchestration matches on either its full name or its short name, whichever
				// entry comes first. For example, a full name such as "A.B.Order" and a short name
				// such as "Order" both find the same item.
				var orchestration = model.Orchestrations.FirstOrDefault(o => string.Equals(o.FullName, artifactName, StringComparison.OrdinalIgnoreCase) || string.Equals(o.Name, artifactName, StringComparison.OrdinalIgnoreCase));
				if (orchestration == null)
				{
					NotFound(builder, kind, artifactName);
				}
				else
				{
					OrchestrationFacts(builder, orchestration, routes);
				}
				break;
			case BizTalkBuildingBlockKind.Pipeline:
				// Pipelines go through FindPipeline, so a short name after the last dot also
				// resolves, unlike ports and maps.
				var pipeline = FindPipeline(model, artifactName);
				if (pipeline == null)
				{
					NotFound(builder, kind, artifactName);
				}
				else
				{
					PipelineFacts(builder, pipeline);
				}
				break;
			case BizTalkBuildingBlockKind.Map:
				// Maps match on full name only, ignoring case; a short map name falls through to
				// NotFound.
				var map = model.Maps.FirstOrDefault(m => string.Equals(m.FullName, artifactName, StringComparison.OrdinalIgnoreCase));
				if (map == null)
				{
					NotFound(builder, kind, artifactName);
				}
				else
				{
					MapFacts(builder, model, map);
				}
				break;
			default:
				throw new ArgumentOutOfRangeException(nameof(kind));
		}

		// An unknown artifact never throws here: the result is the one-line not-present sentence,
		// which Render still hashes and wraps with generation info.
		return BizTalkMarkdown.Finish(builder);
	}

	/// <summary>
	/// The section recording how the document was generated: the generator, the extractor version, the
	/// environment, the model hash and the options the document was generated with.
	/// </summary>
	public static string GenerationInfo(BizTalkEnvironmentModel model, string modelHash, BizTalkRenderOptions options, string integrationKeyPattern = null, IEnumerable<BizTalkApplicationSystemMapping> systems = null)
	{
		// The optional key pattern and system mappings are only recorded when a caller passes
		// them. Render passes neither, so a building-block document lists only the four option
		// rows.
		options ??= BizTalkRenderOptions.Default;
		var builder = new StringBuilder();
		// A single-row table. The generator text is fixed, while the extractor version and
		// environment come from the model.
		BizTalkMarkdown.Table(builder, ["Generator", "Extractor", "Environment", "Model hash"], [[
			"BizTalkArticleGenerator/1.0",
			BizTalkMarkdown.Cell(model.ExtractorVersion),
			BizTalkMarkdown.Cell(model.LogAgentName),
			BizTalkMarkdown.Code(modelHash)]]);
		builder.Append('\n').Append("Generated with these options. Run the generation again with the same options to reproduce this document.").Append("\n\n");
		var optionRows = new List<IReadOnlyList<string>>();
		// The abbreviation pattern and the system mapping, when generation supplied them (ADR-047,
		// ADR-043): two things that change what the document means, so they are part of the record.
		if (!string.IsNullOrEmpty(integrationKeyPattern))
		{
			optionRows.Add(["Integration Key pattern", BizTalkMarkdown.Code(integrationKeyPattern)]);
		}

		// Null mappings are skipped and the rest are sorted by application name with ordinal
		// comparison, so the rows are stable across runs. A blank system name falls back to the id
		// in invariant culture; for example, id 42 shows as "#42".
		foreach (var system in (systems ?? Enumerable.Empty<BizTalkApplicationSystemMapping>()).Where(s => s != null).OrderBy(s => s.ApplicationName, StringComparer.Ordinal))
		{
			optionRows.Add([$"Repository System of {BizTalkMarkdown.Cell(system.ApplicationName)}", BizTalkMarkdown.Cell(string.IsNullOrWhiteSpace(system.SystemName) ? "#" + system.SystemId.ToString(System.Globalization.CultureInfo.InvariantCulture) : system.SystemName)]);
		}

		// These four rows always follow any pattern and system rows, whatever options were set.
		optionRows.AddRange(
		[
			["Follow transport loopbacks", BizTalkMarkdown.YesNo(options.FollowTransportLoopbacks)],
			["Pipeline stages and components", BizTalkMarkdown.YesNo(options.IncludePipelineStages)],
			["Pipeline and adapter configuration (redacted)", BizTalkMarkdown.YesNo(options.IncludeConfiguration)],
			["Orchestration design", OrchestrationDesignText(options.OrchestrationDesign)]
		]);

		BizTalkMarkdown.Table(builder, ["Option", "Value"], optionRows);
		return BizTalkMarkdown.Finish(builder);
	}

	private static string OrchestrationDesignText(string design)
	{
		// Only "None" and "OdxAndImage", in any letter case, get their own text. Every other
		// value, null included, shows the default text on the last line.
		if (string.Equals(design, "None", StringComparison.OrdinalIgnoreCase))
		{
			return "None";
		}

		return string.Equals(design, "OdxAndImage", StringComparison.OrdinalIgnoreCase) ? "ODX as Mermaid and designer image" : "ODX as Mermaid";
	}

	/// <summary>
	/// A filter as readable text: the groups joined by "or", the statements of each group by "and".
	/// </summary>
	public static string FilterText(BizTalkFilterModel filter)
	{
		// Both a null filter and an empty one read "None", so the send-port Filter row is never
		// blank.
		if (filter == null || filter.IsEmpty)
		{
			return "None";
		}

		var groups = new List<string>();
		foreach (var group in filter.Groups)
		{
			// Each statement becomes the bold property, then the operator symbol, then a space and
			// the value only when the value is non-null. An operator without a value therefore
			// ends right after its symbol.
			groups.Add(string.Join(" **and** ", group.Statements.Select(s => "**" + BizTalkMarkdown.Cell(s.Property) + "** " + s.OperatorSymbol + (s.Value == null ? string.Empty : " " + BizTalkMarkdown.Cell(s.Value)))));
		}

		// Groups are OR-ed and statements within a group AND-ed. For example, groups [A, B] and
		// [C] give "A **and** B<br>**or** C", while a single group gets no "or" at all.
		return groups.Count == 1 ? groups[0] : string.Join("<br>**or** ", groups);
	}

	/// <summary>
	/// The stages of a pipeline with their components, or a pass-through note when no stage has any.
	/// </summary>
	public static void PipelineStages(StringBuilder builder, BizTalkPipelineModel pipeline)
	{
		var rows = new List<IReadOnlyList<string>>();
		// Rows come only from components, so stages without components add nothing. A pipeline
		// whose stages are all empty prints the pass-through note instead of a table.
		foreach (var stage in pipeline.Stages)
		{
			foreach (var component in stage.Components)
			{
				rows.Add([BizTalkMarkdown.Cell(stage.Name), BizTalkMarkdown.Cell(component.Name), BizTalkMarkdown.Code(component.TypeName)]);
			}
		}

		if (rows.Count == 0)
		{
			builder.Append("Pass-through: no stages with components.").Append('\n');
			return;
		}

		BizTalkMarkdown.Table(builder, ["Stage", "Component", "Type"], rows);
	}

	/// <summary>
	/// Pipeline component configuration, one row per property. A masked value that was redacted is shown
	/// as <c>[REDACTED]</c> and marked as redacted.
	/// </summary>
	public static void PipelineConfiguration(StringBuilder builder, IReadOnlyList<BizTalkPipelineInstanceComponentModel> configuration)
	{
		var rows = new List<IReadOnlyList<string>>();
		// One row per property. A component with no properties leaves no row, so it does not
		// appear in the table.
		foreach (var component in configuration)
		{
			foreach (var property in component.Properties)
			{
				rows.Add([BizTalkMarkdown.Cell(component.StageName), BizTalkMarkdown.Code(component.ComponentTypeName), BizTalkMarkdown.Cell(property.Name), ConfigurationValue(property)]);
			}
		}

		BizTalkMarkdown.Table(builder, ["Stage", "Component", "Property", "Value"], rows);
	}

	private static string ConfigurationValue(BizTalkConfigurationPropertyModel property)
	{
		// The italic marker is used only when a property is both masked and holds exactly
		// "[REDACTED]". Every other value, masked or not, is written as code exactly as stored in
		// the model.
		return property.IsMasked && property.Value == "[REDACTED]" ? "*[REDACTED]*" : BizTalkMarkdown.Code(property.Value);
	}

	/// <summary>Adapter configuration name/value pairs, with the same masking as pipeline configuration.</summary>
	public static void AdapterConfiguration(StringBuilder builder, IReadOnlyList<BizTalkConfigurationPropertyModel> configuration)
	{
		var rows = new List<IReadOnlyList<string>>();
		foreach (var property in configuration)
		{
			rows.Add([BizTalkMarkdown.Cell(property.Name), ConfigurationValue(property)]);
		}

		BizTalkMarkdown.Table(builder, ["Property", "Value"], rows);
	}

	/// <summary>
	/// The row for one transport of a send port, primary or backup: adapter, address, host, retry,
	/// ordered delivery and service window.
	/// </summary>
	private static IReadOnlyList<string> TransportRow(string kind, BizTalkSendTransportModel transport)
	{
		// Retry is formatted in invariant culture; for example, RetryCount 3 and
		// RetryIntervalMinutes 5 give "3 × 5 min". The window shows as "from–to" only when
		// HasServiceWindow is set, otherwise "No".
		return [kind, BizTalkMarkdown.Cell(transport.AdapterName), BizTalkMarkdown.Code(transport.Address), BizTalkMarkdown.Cell(transport.HostName), string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} × {1} min", transport.RetryCount, transport.RetryIntervalMinutes), BizTalkMarkdown.YesNo(transport.IsOrderedDelivery), transport.HasServiceWindow ? BizTalkMarkdown.Cell(transport.ServiceWindowFrom + "–" + transport.ServiceWindowTo) : "No"];
	}

	/// <summary>
	/// The properties of an orchestration, its logical ports with their bindings and activation, the
	/// correlated receives it waits for, what it publishes, and the orchestrations it calls or starts.
	/// </summary>
	private static void OrchestrationFacts(StringBuilder builder, BizTalkOrchestrationModel orchestration, BizTalkRouteIndex routes)
	{
		BizTalkMarkdown.Properties(builder, [
			new("Application", BizTalkMarkdown.Cell(orchestration.ApplicationName)),
			new("Assembly", BizTalkMarkdown.Cell(orchestration.AssemblyName)),
			new("Host", BizTalkMarkdown.Cell(orchestration.HostName)),
			new("Description", BizTalkMarkdown.Cell(orchestration.Description))
		]);

		var portRows = new List<IReadOnlyList<string>>();
		foreach (var port in orchestration.Ports)
		{
			// The first non-null name wins, in the order receive port, send port, send port group.
			var bound = port.BoundReceivePortName ?? port.BoundSendPortName ?? port.BoundSendPortGroupName;
			// A polarity other than Receive or Send shows a dash. The binding column is the enum
			// member name as written.
			portRows.Add([BizTalkMarkdown.Cell(port.Name), port.Polarity == BizTalkPortPolarity.Receive ? "Receive" : port.Polarity == BizTalkPortPolarity.Send ? "Send" : "—", port.BindingKind.ToString(), BizTalkMarkdown.Cell(bound), ActivatesCell(orchestration, port), ActivatingReceiveCell(orchestration, port), ActivationFilterCell(orchestration, port)]);
		}

		// The explanatory paragraph and the port table appear only when the orchestration has
		// logical ports.
		if (portRows.Count > 0)
		{
			builder.Append('\n').Append("A logical port is the orchestration's own port; **Bound to** names the BizTalk receive or send port that connects it. A message on an activating port starts a new instance of the orchestration, through its activating Receive shape, when it passes that shape's activation filter.").Append("\n\n");
			BizTalkMarkdown.Table(builder, ["Logical port", "Direction", "Binding", "Bound to", "Activates", "Activating Receive shape", "Activation filter"], portRows);
		}

		// Any state other than Read adds this note, with a fixed fallback reason. The same check
		// makes the activation cells read "not read".
		if (orchestration.SubscriptionsState != BizTalkSubscriptionsState.Read)
		{
			builder.Append('\n').Append($"> The activation filters and correlated receives of this orchestration were not read: {orchestration.SubscriptionsNotReadReason ?? "the designer model was not read"}.").Append('\n');
		}

		if (orchestration.CorrelatedReceives.Count > 0)
		{
			builder.Append('\n').Append("**").Append("Waits for (correlated receives)").Append("**\n\n");
			builder.Append("Once an instance has started, it also waits for these messages. BizTalk delivers only those whose correlation properties have the same values as the messages that started the instance.").Append("\n\n");
			var receiveRows = new List<IReadOnlyList<string>>();
			foreach (var receive in orchestration.CorrelatedReceives)
			{
				// Kinds other than the two convoys show as "Reply". An empty message type and an
				// empty property list each show a dash.
				receiveRows.Add([BizTalkMarkdown.Cell(receive.ShapeName), BizTalkMarkdown.Cell(receive.PortName), string.IsNullOrEmpty(receive.MessageTypeFullName) ? "—" : BizTalkMarkdown.Code(receive.MessageTypeFullName), BizTalkMarkdown.Cell(receive.CorrelationSetName), receive.Properties.Count == 0 ? "—" : BizTalkMarkdown.Cell(string.Join(", ", receive.Properties)), receive.Kind switch { BizTalkCorrelationKind.SequentialConvoy => "Sequential convoy", BizTalkCorrelationKind.ParallelConvoy => "Parallel convoy", _ => "Reply" }, InitializedByCell(receive)]);
			}

			BizTalkMarkdown.Table(builder, ["Receive shape", "Logical port", "Message type", "Correlation set", "Correlated on", "Kind", "Initialized by"], receiveRows);
		}

		// What the orchestration publishes through its direct-bound send ports - and which subscriptions
		// could match that. ADR-043. Rendered after the inbound section: "Waits for" is what the
		// orchestration is woken by, "Publishes" is what happens when it carries on.
		PublishesTable(builder, orchestration, routes);

		// Each invocation is one bullet, and its InvokeKind text is written as is before the
		// invoked full name.
		if (orchestration.Invocations.Count > 0)
		{
			builder.Append('\n').Append("**").Append("Calls or starts").Append("**\n\n");
			foreach (var invocation in orchestration.Invocations)
			{
				builder.Append("- ").Append(invocation.InvokeKind).Append(' ').Append(BizTalkMarkdown.Cell(invocation.InvokedOrchestrationFullName)).Append('\n');
			}
		}
	}

	/// <summary>
	/// The <c>Publishes (direct-bound sends)</c> table (ADR-043): per Send shape its logical port,
	/// message type and the properties it sets, with the route subscribers that take up what it publishes.
	/// A message type that is not known is reported as decided at run time, never dropped.
	/// </summary>
	private static void PublishesTable(StringBuilder builder, BizTalkOrchestrationModel orchestration, BizTalkRouteIndex routes)
	{
		// Nothing is written, not even the heading, for an orchestration that publishes nothing.
		if (orchestration.Publishes.Count == 0)
		{
			return;
		}

		builder.Append('\n').Append("**").Append("Publishes (direct-bound sends)").Append("**\n\n");
		builder.Append("These Send shapes publish to the MessageBox, not to a named port: whatever subscribes on the message type or on the context properties the message carries receives it. *Likely* means the subscriber filters only on properties this orchestration sets; configuration cannot prove the values match.").Append("\n\n");
		var rows = new List<IReadOnlyList<string>>();
		foreach (var publish in orchestration.Publishes)
		{
			// A route counts as a subscriber when one of its publishing orchestrations matches
			// this orchestration's full name and this Send shape's name, both compared ordinally.
			// Uncertain matches get "(likely)". Because Distinct runs on the labelled text, one
			// port can appear both plain and as "(likely)". A null index yields "None".
			var subscribers = (routes?.Routes ?? Array.Empty<BizTalkRouteModel>())
				.Select(r => (Route: r, Closing: r.PublishingOrchestrations.FirstOrDefault(p => string.Equals(p.OrchestrationFullName, orchestration.FullName, StringComparison.Ordinal) && string.Equals(p.ShapeName, publish.ShapeName, StringComparison.Ordinal))))
				.Where(x => x.Closing != null)
				.Select(x => x.Closing.IsCertain ? x.Route.SubscriberName : $"{x.Route.SubscriberName} (likely)")
				.Distinct(StringComparer.Ordinal)
				.OrderBy(n => n, StringComparer.Ordinal)
				.ToList();
			// The resolved message type is preferred. Otherwise the declared type gets the
			// run-time suffix, and with neither the cell shows a dash.
			var messageType = publish.BizTalkMessageType;
			if (messageType == null && !string.IsNullOrEmpty(publish.MessageTypeFullName))
			{
				messageType = publish.MessageTypeFullName + " (decided at run time)";
			}

			rows.Add([BizTalkMarkdown.Cell(publish.ShapeName), BizTalkMarkdown.Cell(publish.PortName), messageType == null ? "—" : BizTalkMarkdown.Code(messageType), publish.Properties.Count == 0 ? "—" : BizTalkMarkdown.Cell(string.Join(", ", publish.Properties)), subscribers.Count == 0 ? "None" : BizTalkMarkdown.Cell(string.Join(", ", subscribers))]);
		}

		BizTalkMarkdown.Table(builder, ["Send shape", "Logical port", "Message type", "Sets properties", "Subscribers"], rows);
	}

	/// <summary>
	/// Who inside a BizTalk application this send port gets its orders from: the orchestration origins of
	/// every route whose subscriber is this port (ADR-043). Null when no orchestration publishes
	/// through it.
	/// </summary>
	private static string PublishedBy(BizTalkRouteIndex routes, string sendPortName)
	{
		// Takes the routes whose subscriber is this send port and lists every publishing
		// orchestration on them, marking uncertain ones "likely". Returning null lets
		// SendPortFacts leave out the "Published by" row entirely.
		var publishers = (routes?.OfSubscriber(sendPortName) ?? Array.Empty<BizTalkRouteModel>())
			.SelectMany(r => r.PublishingOrchestrations)
			.Select(p => p.IsCertain ? $"orchestration {p.OrchestrationName} (Send shape {p.ShapeName})" : $"orchestration {p.OrchestrationName} (Send shape {p.ShapeName}), likely")
			.Distinct(StringComparer.Ordinal)
			.OrderBy(n => n, StringComparer.Ordinal)
			.ToList();
		return publishers.Count == 0 ? null : BizTalkMarkdown.Cell(string.Join("; ", publishers));
	}

	/// <summary>The "Activates" cell of an orchestration port (ADR-043): the document types its activating Receive shapes accept, from the ODX filters, or the declared message types / operations when nothing is filtered.</summary>
	private static string ActivatesCell(BizTalkOrchestrationModel orchestration, BizTalkOrchestrationPortModel port)
	{
		// A port with no activations answers "No" before the resolver is consulted.
		if (port.Activations.Count == 0)
		{
			return "No";
		}

		// Schema types resolved from the activation filters come first. Only when none exist does
		// each activation fall back to its message type full name, or to its operation name when
		// that is null.
		var types = BizTalkRouteResolver.ActivationSchemaTypes(orchestration, port.Name);
		if (types.Count == 0)
		{
			types = port.Activations.Select(a => a.MessageTypeFullName ?? a.OperationName).ToList();
		}

		return string.Join(", ", types.Select(BizTalkMarkdown.Code));
	}

	/// <summary>The "Initialized by" cell of a correlated Receive (ADR-043): for a parallel convoy the other initializers joined with <c>or</c>, when one arrives first; otherwise the initializers of the correlation set, or a dash when there are none.</summary>
	private static string InitializedByCell(BizTalkOrchestrationCorrelatedReceiveModel receive)
	{
		// For a parallel convoy the receive's other initializers are listed; for example, others A
		// and B give "A or B, when it arrives first". With none, the cell shows a dash.
		if (receive.Kind == BizTalkCorrelationKind.ParallelConvoy)
		{
			var others = receive.OtherInitializers().ToList();
			return others.Count == 0 ? "—" : BizTalkMarkdown.Cell($"{string.Join(" or ", others)}, when it arrives first");
		}

		return receive.InitializedBy.Count == 0 ? "—" : BizTalkMarkdown.Cell(string.Join(", ", receive.InitializedBy));
	}

	/// <summary>
	/// The "Activating Receive shape" cell of an orchestration port: the shape name for an activating port
	/// (more than one shape can activate the same port), "not read" when the designer model was not read,
	/// and a dash for a port that does not activate an instance.
	/// </summary>
	private static string ActivatingReceiveCell(BizTalkOrchestrationModel orchestration, BizTalkOrchestrationPortModel port)
	{
		// The activation check runs before the state check, so "not read" only ever appears on
		// activating ports.
		if (!port.IsActivating)
		{
			return "—";
		}

		if (orchestration.SubscriptionsState != BizTalkSubscriptionsState.Read)
		{
			return "not read";
		}

		// Shapes are matched to the port by name with case-sensitive ordinal comparison; unnamed
		// shapes are dropped and the names are deduplicated and sorted.
		var names = orchestration.ActivatingReceives
			.Where(r => string.Equals(r.PortName, port.Name, StringComparison.Ordinal) && !string.IsNullOrEmpty(r.ShapeName))
			.Select(r => r.ShapeName)
			.Distinct(StringComparer.Ordinal)
			.OrderBy(n => n, StringComparer.Ordinal)
			.ToList();
		return names.Count == 0 ? "—" : BizTalkMarkdown.Cell(string.Join(", ", names));
	}

	/// <summary>
	/// The "Activation filter" cell of an orchestration port: the filter groups of its activating Receive
	/// shapes, qualified with the bound receive port for a physical port bound to one, and a note on what
	/// is accepted when nothing is filtered.
	/// </summary>
	private static string ActivationFilterCell(BizTalkOrchestrationModel orchestration, BizTalkOrchestrationPortModel port)
	{
		if (!port.IsActivating)
		{
			return "—";
		}

		if (orchestration.SubscriptionsState != BizTalkSubscriptionsState.Read)
		{
			return "not read";
		}

		// The distinct filters the activating shapes have: one receive shape almost always - with more than
		// one, a message activates through any of them.
		var filters = orchestration.ActivatingReceives
			.Where(r => string.Equals(r.PortName, port.Name, StringComparison.Ordinal) && r.Filter != null)
			.SelectMany(r => r.Filter.Groups)
			.Where(g => g.Statements.Count > 0)
			.Select(g => g.Text)
			.Distinct(StringComparer.Ordinal)
			.ToList();
		// A physical port bound to a receive port only gets messages from that port, so the filter
		// text is qualified with its name.
		var fromImplied = port.BindingKind == BizTalkPortBindingKind.Physical && !string.IsNullOrEmpty(port.BoundReceivePortName);

		// With no filter statements, the text depends on the binding: bound receive port, direct
		// binding, or neither.
		if (filters.Count == 0)
		{
			if (fromImplied)
			{
				return BizTalkMarkdown.Cell($"No filter: only messages from {port.BoundReceivePortName}");
			}

			return port.BindingKind == BizTalkPortBindingKind.Direct ? "No filter: any publisher of this message type" : "No filter";
		}

		// One filter is shown as is. Several are each wrapped in parentheses and joined, for
		// example "(X) OR (Y)", because a message activates through any of them.
		var text = filters.Count == 1 ? filters[0] : string.Join(" OR ", filters.Select(f => "(" + f + ")"));
		return BizTalkMarkdown.Cell(fromImplied ? $"From {port.BoundReceivePortName} only: {text}" : text);
	}

	private static void PipelineFacts(StringBuilder builder, BizTalkPipelineModel pipeline)
	{
		BizTalkMarkdown.Properties(builder, [
			new("Application", BizTalkMarkdown.Cell(pipeline.ApplicationName)),
			new("Kind", pipeline.Kind.ToString()),
			new("Shipped with BizTalk", BizTalkMarkdown.YesNo(pipeline.IsSystem)),
			new("Type", BizTalkMarkdown.Code(pipeline.FullName)),
			new("Description", BizTalkMarkdown.Cell(pipeline.Description))
		]);

		// In the pipeline's own document the stages are always written; IncludePipelineStages only
		// governs the send-port view.
		builder.Append('\n').Append("**").Append("Pipeline stages").Append("**\n\n");
		PipelineStages(builder, pipeline);
	}

	private static void MapFacts(StringBuilder builder, BizTalkEnvironmentModel model, BizTalkMapModel map)
	{
		// The ports the map is wired to, from the extracted references rather than a name search.
		var users = new SortedSet<string>(StringComparer.Ordinal);
		// The sorted set deduplicates the ports and orders them ordinally. A port that uses the
		// map both inbound and outbound is listed once, and "Receive port" entries sort before
		// "Send port" ones.
		foreach (var port in model.ReceivePorts)
		{
			if (port.InboundMaps.Concat(port.OutboundMaps).Any(m => string.Equals(m.MapFullName, map.FullName, StringComparison.Ordinal)))
			{
				users.Add("Receive port " + port.Name);
			}
		}

		foreach (var port in model.SendPorts)
		{
			if (port.InboundMaps.Concat(port.OutboundMaps).Any(m => string.Equals(m.MapFullName, map.FullName, StringComparison.Ordinal)))
			{
				users.Add("Send port " + port.Name);
			}
		}

		BizTalkMarkdown.Properties(builder, [
			new("Application", BizTalkMarkdown.Cell(map.ApplicationName)),
			new("Source schema", BizTalkMarkdown.Code(map.SourceSchema)),
			new("Target schema", BizTalkMarkdown.Code(map.TargetSchema)),
			new("Used by", users.Count == 0 ? "None" : BizTalkMarkdown.Cell(string.Join(", ", users))),
			new("Description", BizTalkMarkdown.Cell(map.Description))
		]);
	}

	private static void Maps(StringBuilder builder, string title, IReadOnlyList<BizTalkMapReferenceModel> maps)
	{
		// An empty list writes nothing, so a port without maps gets no heading.
		if (maps.Count == 0)
		{
			return;
		}

		builder.Append('\n').Append("**").Append(title).Append("**\n\n");
		foreach (var map in maps)
		{
			builder.Append("- ").Append(BizTalkMarkdown.Code(map.MapFullName)).Append('\n');
		}
	}

	/// <summary>The part of a pipeline name after its last dot, or the name itself when there is none.</summary>
	public static string ShortPipelineName(string name)
	{
		// Null or empty names are returned unchanged rather than throwing.
		if (string.IsNullOrEmpty(name))
		{
			return name;
		}

		var lastDot = name.LastIndexOf('.');
		// For example, "A.B.Pipe" gives "Pipe". A name ending in a dot, such as "A.B.", is
		// returned whole, so the result is never empty.
		return lastDot < 0 || lastDot >= name.Length - 1 ? name : name.Substring(lastDot + 1);
	}

	/// <summary>
	/// Finds a pipeline by full name, by plain name, or by the last-dot short name.
	/// </summary>
	public static BizTalkPipelineModel FindPipeline(BizTalkEnvironmentModel model, string name)
	{
		// Ports without a pipeline name resolve to no pipeline, so their stage sections are
		// skipped.
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}

		// The three passes run in order, each ignoring case. A full-name match therefore beats an
		// earlier pipeline that matches only by its short name, and the short-name pass compares
		// each pipeline's short name against the whole given name.
		return model.Pipelines.FirstOrDefault(p => string.Equals(p.FullName, name, StringComparison.OrdinalIgnoreCase))
			?? model.Pipelines.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
			?? model.Pipelines.FirstOrDefault(p => string.Equals(ShortPipelineName(p.Name), name, StringComparison.OrdinalIgnoreCase));
	}

	/// <summary>
	/// The receive locations of a port as a table: name, adapter, address, host and pipeline.
	/// </summary>
	public static void ReceiveLocations(StringBuilder builder, BizTalkReceivePortModel port)
	{
		var locationRows = new List<IReadOnlyList<string>>();
		foreach (var location in port.Locations)
		{
			// The pipeline column shows only the short name after the last dot.
			locationRows.Add([BizTalkMarkdown.Cell(location.Name), BizTalkMarkdown.Cell(location.AdapterName), BizTalkMarkdown.Code(location.Address), BizTalkMarkdown.Cell(location.HostName), BizTalkMarkdown.Cell(ShortPipelineName(location.ReceivePipelineName))]);
		}

		BizTalkMarkdown.Table(builder, ["Receive location", "Adapter", "Address", "Host", "Pipeline"], locationRows);
	}

	private static void ReceivePortFacts(StringBuilder builder, BizTalkEnvironmentModel model, BizTalkRouteIndex routes, BizTalkReceivePortModel port, BizTalkRenderOptions options)
	{
		// The route count is read straight from the route index. A direct caller of Facts must
		// therefore pass a non-null index for receive ports, whereas the orchestration and
		// send-port paths accept null.
		BizTalkMarkdown.Properties(builder, [
			new("Application", BizTalkMarkdown.Cell(port.ApplicationName)),
			new("Two-way", BizTalkMarkdown.YesNo(port.IsTwoWay)),
			new("Tracking", BizTalkMarkdown.YesNo(port.IsTrackingEnabled)),
			new("Failed message routing", BizTalkMarkdown.YesNo(port.RoutesFailedMessages)),
			new("Subscribing routes", BizTalkMarkdown.Number(routes.FromReceivePort(port.Name).Count)),
			new("Description", BizTalkMarkdown.Cell(port.Description))
		]);

		builder.Append('\n').Append("**").Append("Receive locations").Append("**\n\n");
		ReceiveLocations(builder, port);

		Maps(builder, "Inbound maps", port.InboundMaps);
		Maps(builder, "Outbound maps", port.OutboundMaps);

		// Each location with pipeline configuration gets its own heading naming the location.
		// Locations without configuration are skipped, even when the option is on.
		if (options.IncludeConfiguration)
		{
			foreach (var location in port.Locations.Where(l => l.ReceivePipelineConfiguration.Count > 0))
			{
				builder.Append('\n').Append("**").Append("Configuration").Append(": ").Append(BizTalkMarkdown.Cell(location.Name)).Append("**\n\n");
				PipelineConfiguration(builder, location.ReceivePipelineConfiguration);
			}
		}
	}

	private static void SendPortFacts(StringBuilder builder, BizTalkEnvironmentModel model, BizTalkRouteIndex routes, BizTalkSendPortModel port, BizTalkRenderOptions options)
	{
		var properties = new List<KeyValuePair<string, string>>
		{
			new("Application", BizTalkMarkdown.Cell(port.ApplicationName)),
			new("Dynamic", BizTalkMarkdown.YesNo(port.IsDynamic)),
			new("Two-way", BizTalkMarkdown.YesNo(port.IsTwoWay)),
			new("Priority", BizTalkMarkdown.Number(port.Priority)),
			new("Tracking", BizTalkMarkdown.YesNo(port.IsTrackingEnabled)),
			new("Failed message routing", BizTalkMarkdown.YesNo(port.RoutesFailedMessages)),
			new("Stop sending on failure", BizTalkMarkdown.YesNo(port.StopsSendingOnFailure)),
			new("Filter", FilterText(port.Filter)),
			new("Send port groups", port.SendPortGroupNames.Count == 0 ? "None" : BizTalkMarkdown.Cell(string.Join(", ", port.SendPortGroupNames))),
			new("Description", BizTalkMarkdown.Cell(port.Description))
		};

		// Who feeds it: ADR-043 names the producing orchestration, so the report can do the same.
		var publishedBy = PublishedBy(routes, port.Name);
		if (publishedBy != null)
		{
			// The Filter row is always in the list above, so FindIndex finds it and "Published by"
			// lands directly after it.
			properties.Insert(properties.FindIndex(f => f.Key == "Filter") + 1, new("Published by", publishedBy));
		}

		BizTalkMarkdown.Properties(builder, properties);

		var transports = new List<IReadOnlyList<string>>();
		// The transport table is omitted when the port has neither a primary nor a backup
		// transport.
		if (port.PrimaryTransport != null)
		{
			transports.Add(TransportRow("Primary transport", port.PrimaryTransport));
		}

		if (port.BackupTransport != null)
		{
			transports.Add(TransportRow("Backup transport", port.BackupTransport));
		}

		if (transports.Count > 0)
		{
			builder.Append('\n');
			BizTalkMarkdown.Table(builder, ["Type", "Adapter", "Address", "Host", "Retry", "Ordered delivery", "Service window"], transports);
		}

		var sendPipeline = FindPipeline(model, port.SendPipelineName);
		// Stages need both a resolvable pipeline name and the option to be on; an unresolved name
		// silently skips the section.
		if (sendPipeline != null && options.IncludePipelineStages)
		{
			builder.Append('\n').Append("**").Append("Pipeline stages").Append(": ").Append(BizTalkMarkdown.Cell(ShortPipelineName(sendPipeline.Name))).Append("**\n\n");
			PipelineStages(builder, sendPipeline);
		}

		if (options.IncludeConfiguration && port.SendPipelineConfiguration.Count > 0)
		{
			builder.Append('\n').Append("**").Append("Configuration").Append("**\n\n");
			PipelineConfiguration(builder, port.SendPipelineConfiguration);
		}

		// Only the primary transport's adapter configuration is rendered; the backup transport's
		// is not shown.
		if (options.IncludeConfiguration && port.PrimaryTransport != null && port.PrimaryTransport.AdapterConfiguration.Count > 0)
		{
			// The heading reads "Adapter configuration".
			builder.Append('\n').Append("**").Append("Adapter").Append(' ').Append("Configuration".ToLowerInvariant()).Append("**\n\n");
			AdapterConfiguration(builder, port.PrimaryTransport.AdapterConfiguration);
		}

		// Outbound maps run on the way out, inbound on the way back of a two-way port.
		Maps(builder, "Outbound maps", port.OutboundMaps);
		Maps(builder, "Inbound maps", port.InboundMaps);
	}

	private static void NotFound(StringBuilder builder, BizTalkBuildingBlockKind kind, string artifactName)
	{
		// The bold name is passed through Cell, like every other name that goes into the Markdown
		// output.
		builder.Append($"{KindLabel(kind)} **{BizTalkMarkdown.Cell(artifactName)}** is not present in this BizTalk group.").Append('\n');
	}
}
