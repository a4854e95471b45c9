/*
 * Turns one selected set of routes into an article of ten Markdown content sections plus a
 * generation-info section. Render first builds a private Context, which resolves the selection's
 * route ids against the route index. Context then gathers the receive ports, send ports and
 * orchestrations those routes touch, each list sorted so the output does not depend on selection
 * order. Each section method reads that Context and returns a string. The findings count and the
 * model hash must be taken before the generation-info section is appended. The flow graph is built
 * through MermaidBuilder, while the sequenceDiagram is written out by hand.
 */
using Gallerel.Libraries.Core.BizTalk.Articles.Routing;
using System.Globalization;
using System.Text;

namespace Gallerel.Libraries.Core.BizTalk.Articles.Rendering;

/// <summary>
/// Renders the body of a BizTalk Integration Article from one flow selection.
/// </summary>
public static class BizTalkIntegrationRenderer
{
    /// <summary>
    /// Most routes the sequence diagram draws. Routes are taken in id order, so the first twelve
    /// are drawn and the rest are counted in one trailing line: 15 routes give a note of 3 more.
    /// </summary>
    private const int SequenceRouteLimit = 12;

    /// <summary>
    /// Renders the document for a flow selection.
    /// </summary>
    public static BizTalkRenderedDocument Render(
        BizTalkEnvironmentModel model,
        BizTalkRouteIndex routes,
        BizTalkIntegrationSelection selection,
        string slug,
        BizTalkRenderOptions options,
        IBizTalkDocumentReferences references,
        IEnumerable<BizTalkApplicationSystemMapping>? systems = null)
    {
        // Only model and selection are mandatory. The three other references fall back below, and
        // slug and systems are passed on unchecked.
        if (model is null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        if (selection is null)
        {
            throw new ArgumentNullException(nameof(selection));
        }

        // Without an index, the routes are resolved from the model itself. A caller may therefore
        // pass null here, although the parameter type is not nullable.
        routes ??= BizTalkRouteResolver.Resolve(model, false);
        options ??= BizTalkRenderOptions.Default;
        references ??= NoBizTalkDocumentReferences.Instance;

        // Context does its gathering in its constructor, including any AddNotShown calls on its
        // scope. That same scope object is attached to the document below and later handed to
        // every IncludeOrFacts call.
        var context = new Context(model, routes, selection, options, references);

        var document = new BizTalkRenderedDocument
        {
            Kind = "BizTalk Integration",
            GenerationKey = BizTalkGenerationKeys.Integration(model.EnvironmentKey, slug),
            Title = selection.Title,
            SensitiveScope = context.Scope,
        };

        // Sections are added in the article's reading order: summary, graph, sequence, then the
        // receive-to-send walk, operations, neighbours and findings.
        document.Sections.Add(new BizTalkRenderedSection(
            "biztalk-flow-summary",
            Summary(context)));
        document.Sections.Add(new BizTalkRenderedSection(
            "biztalk-flow-diagram",
            Diagram(context)));
        document.Sections.Add(new BizTalkRenderedSection(
            "biztalk-flow-sequence",
            Sequence(context)));
        document.Sections.Add(new BizTalkRenderedSection(
            "biztalk-flow-receive",
            Receive(context)));
        document.Sections.Add(new BizTalkRenderedSection(
            "biztalk-flow-routing",
            Routing(context)));
        document.Sections.Add(new BizTalkRenderedSection(
            "biztalk-flow-processing",
            Processing(context)));
        document.Sections.Add(new BizTalkRenderedSection(
            "biztalk-flow-send",
            Send(context)));
        document.Sections.Add(new BizTalkRenderedSection(
            "biztalk-flow-operations",
            Operations(context)));
        document.Sections.Add(new BizTalkRenderedSection(
            "biztalk-flow-neighbours",
            Neighbours(context)));
        // Findings reports its count through an out parameter, so the number stored on the
        // document matches the bullets it rendered, including removed routes.
        document.Sections.Add(new BizTalkRenderedSection(
            "biztalk-flow-findings",
            Findings(context, out var findingCount)));
        document.FindingCount = findingCount;

        // The hash is taken over the ten content sections before the generation-info section
        // exists. That section embeds the hash, so it could not be part of its own input.
        document.ModelHash = BizTalkRenderedDocument.ComputeModelHash(document.Sections);

        // Generation info is appended last and receives the finished hash, the options, the
        // selection's key pattern and the optional system mappings.
        document.Sections.Add(new BizTalkRenderedSection(
            "biztalk-generation-info",
            BizTalkBuildingBlockRenderer.GenerationInfo(model, document.ModelHash, options, selection.IntegrationKeyPattern, systems)));

        return document;
    }

    // --- sections -------------------------------------------------------

    private static string Summary(Context context)
    {
        // Sorted ordinal sets keep each list in a stable order and drop duplicates. A port or
        // route without an application adds an empty string, which Join later skips.
        var sources = new SortedSet<string>(StringComparer.Ordinal);
        var subscribers = new SortedSet<string>(StringComparer.Ordinal);
        var inboundAdapters = new SortedSet<string>(StringComparer.Ordinal);
        var outboundAdapters = new SortedSet<string>(StringComparer.Ordinal);

        foreach (var port in context.SourcePorts)
        {
            sources.Add(port.ApplicationName ?? string.Empty);
            foreach (var location in port.Locations)
            {
                if (!string.IsNullOrEmpty(location.AdapterName))
                {
                    // Locations without an adapter name are left out, so a port whose locations
                    // all lack one contributes nothing to the inbound adapter list.
                    inboundAdapters.Add(location.AdapterName!);
                }
            }
        }

        foreach (var route in context.Routes)
        {
            subscribers.Add(route.SubscriberApplicationName ?? string.Empty);
            // Outbound adapter names are taken from each route as given and merged across routes.
            outboundAdapters.UnionWith(route.OutboundAdapterNames);
        }

        var builder = new StringBuilder();
        // An empty integration key is shown with the hand-made selection text. The subscribers row
        // de-duplicates names that several routes share. Crosses applications reads yes as soon as
        // any single route crosses.
        BizTalkMarkdown.Properties(
            builder,
            [
                new KeyValuePair<string, string>(
                    "Integration Key",
                    string.IsNullOrEmpty(context.Selection.IntegrationKey)
                        ? "none (hand-made selection)"
                        : BizTalkMarkdown.Cell(context.Selection.IntegrationKey)),
                new KeyValuePair<string, string>("Routes", BizTalkMarkdown.Number(context.Routes.Count)),
                new KeyValuePair<string, string>(
                    "Entry points",
                    Join(context.SourcePorts.Select(p => p.Name))),
                new KeyValuePair<string, string>(
                    "Subscribers",
                    Join(context.Routes.Select(r => r.SubscriberName).Distinct(StringComparer.Ordinal))),
                new KeyValuePair<string, string>("Source applications", Join(sources)),
                new KeyValuePair<string, string>("Target applications", Join(subscribers)),
                new KeyValuePair<string, string>("Inbound adapters", Join(inboundAdapters)),
                new KeyValuePair<string, string>("Outbound adapters", Join(outboundAdapters)),
                new KeyValuePair<string, string>(
                    "Crosses applications",
                    BizTalkMarkdown.YesNo(context.Routes.Any(r => r.CrossesApplications))),
                new KeyValuePair<string, string>("Environment", BizTalkMarkdown.Cell(context.Model.LogAgentName)),
            ]);

        return BizTalkMarkdown.Finish(builder);
    }

    private static string Diagram(Context context)
    {
        // With no routes there is nothing to attach to the MessageBox, so a sentence replaces the
        // graph.
        if (context.Routes.Count == 0)
        {
            return "No route of this selection could be drawn: every route lacks a resolvable source.";
        }

        // The node count is estimated before drawing: every receive location and source port, the
        // MessageBox, two per route (subscriber and target), and each orchestration. For example,
        // 2 ports with 3 locations, 4 routes and 1 orchestration give 3 + 2 + 1 + 8 + 1 = 15,
        // compared with MaxDiagramNodes.
        int nodes =
            context.SourcePorts.Sum(p => p.Locations.Count) +
            context.SourcePorts.Count +
            1 + // MessageBox
            context.Routes.Count * 2 +
            context.Orchestrations.Count;

        bool overflow = nodes > context.Options.MaxDiagramNodes;

        var mermaid = new MermaidBuilder("LR");
        // Node ids carry a kind prefix (mb, rp:, rl:, orch:, sp:, spg:, app:, target:). This way a
        // receive port and a send port of the same name never share an id.
        var messageBox = mermaid.Node("mb", "MessageBox", MermaidShape.Circle);

        foreach (var port in context.SourcePorts)
        {
            var portNode = mermaid.Node("rp:" + port.Name, port.Name, MermaidShape.Box, port.ApplicationName);
            foreach (var location in port.Locations)
            {
                var locationNode = mermaid.Node(
                    "rl:" + location.Name,
                    location.Name,
                    MermaidShape.Parallelogram,
                    port.ApplicationName);
                // Each location points into its port, labelled with its adapter, and each port
                // then points into the MessageBox.
                mermaid.Edge(locationNode, portNode, location.AdapterName, false);
            }

            mermaid.Edge(portNode, messageBox, null, false);
        }

        // Publishing orchestrations are drawn in both the full and the collapsed diagram. Several
        // routes can name the same orchestration and Send shape; grouping by that pair keeps one
        // entry. Descending order on IsCertain picks a certain entry over a likely one when both
        // exist.
        foreach (var producer in context.Routes
                     .SelectMany(r => r.PublishingOrchestrations)
                     .GroupBy(p => p.OrchestrationFullName + "/" + p.ShapeName)
                     .Select(g => g.OrderByDescending(p => p.IsCertain).First()))
        {
            var orchestration = mermaid.Node(
                "orch:" + producer.OrchestrationFullName,
                producer.OrchestrationName,
                MermaidShape.Stadium,
                producer.ApplicationName);
            // The last argument is true only for a likely publisher, the same flag the
            // continues-in edges pass.
            mermaid.Edge(orchestration, messageBox, producer.ShapeName, !producer.IsCertain);
        }

        if (overflow)
        {
            // The receive side stays readable; the subscribers collapse to one node per application.
            foreach (var application in context.Routes
                         .GroupBy(r => r.SubscriberApplicationName ?? string.Empty)
                         .OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                // Counts distinct subscriber names per application, so two routes to one send port
                // count once. An application with one subscriber gets the singular wording.
                int subscribers = application
                    .Select(r => r.SubscriberName)
                    .Distinct(StringComparer.Ordinal)
                    .Count();

                var label = subscribers == 1
                    ? string.Format(CultureInfo.InvariantCulture, "1 subscriber in {0}", application.Key)
                    : string.Format(CultureInfo.InvariantCulture, "{0} subscribers in {1}", subscribers, application.Key);
                var applicationNode = mermaid.Node("app:" + application.Key, label, MermaidShape.Box, application.Key);
                mermaid.Edge(messageBox, applicationNode, null, false);
            }

            // The explanatory sentence states both the estimate and the limit, and a blank line
            // separates it from the graph.
            return string.Format(
                CultureInfo.InvariantCulture,
                "The flow has {0} elements, above the diagram limit of {1}; the diagram shows the receive side and one node per subscriber application. The tables below list every element.",
                nodes,
                context.Options.MaxDiagramNodes)
                + "\n\n" + mermaid.Build();
        }

        foreach (var route in context.Routes)
        {
            // Without overflow, each route adds its own subscriber branch, shaped by the
            // subscriber kind.
            switch (route.SubscriberKind)
            {
                case BizTalkRouteSubscriberKind.Orchestration:
                {
                    var orchestration = mermaid.Node(
                        "orch:" + route.SubscriberFullName,
                        route.SubscriberName,
                        MermaidShape.Stadium,
                        route.SubscriberApplicationName);
                    mermaid.Edge(messageBox, orchestration, OrchestrationEdgeLabel(route), false);

                    // The orchestration definition is looked up case-insensitively by full name
                    // among the Context's orchestrations. When it is not found, only the
                    // MessageBox edge is drawn for this route.
                    var definition = context.Orchestrations.FirstOrDefault(
                        o => string.Equals(o.FullName, route.SubscriberFullName, StringComparison.OrdinalIgnoreCase));
                    if (definition is null)
                    {
                        continue;
                    }

                    // Only logical send ports bound to a physical send port are followed, and only
                    // when that send port is among the Context's send ports. Each such edge is
                    // labelled with the logical port name.
                    foreach (var port in definition.Ports.Where(p => p.Polarity == BizTalkPortPolarity.Send && p.BoundSendPortName is not null))
                    {
                        var sendPort = context.SendPort(port.BoundSendPortName!);
                        if (sendPort is null)
                        {
                            continue;
                        }

                        var sendPortNode = mermaid.Node("sp:" + sendPort.Name, sendPort.Name, MermaidShape.Box, sendPort.ApplicationName);
                        mermaid.Edge(orchestration, sendPortNode, port.Name, false);

                        Target(mermaid, sendPort, sendPortNode);
                    }

                    break;
                }

                case BizTalkRouteSubscriberKind.SendPortGroup:
                {
                    // A group delivers the message to every send port it contains; one node stands for them.
                    var group = mermaid.Node(
                        "spg:" + route.SubscriberName,
                        route.SubscriberName,
                        MermaidShape.Box,
                        route.SubscriberApplicationName);
                    mermaid.Edge(messageBox, group, RouteLabel(route), false);
                    break;
                }

                default:
                {
                    // The subscriber node is drawn even when the send port is not in the Context.
                    // In that case no target and no continues-in branch are added.
                    var sendPort = context.SendPort(route.SubscriberName);
                    var sendPortNode = mermaid.Node(
                        "sp:" + route.SubscriberName,
                        route.SubscriberName,
                        MermaidShape.Box,
                        route.SubscriberApplicationName);
                    mermaid.Edge(messageBox, sendPortNode, RouteLabel(route), false);

                    if (sendPort is not null)
                    {
                        var target = Target(mermaid, sendPort, sendPortNode);

                        // A continues-in branch is only attempted after a target was drawn,
                        // because the loop starts from where the message was sent.
                        if (route.ContinuesInReceivePortName is not null)
                        {
                            Loopback(mermaid, context, sendPort, sendPortNode, target, route.ContinuesInReceivePortName);
                        }
                    }

                    break;
                }
            }
        }

        return mermaid.Build();
    }

    /// <summary>
    /// Draws a send port's "continues in" branch: the message re-enters through a receive port whose
    /// location receives from where the send port sent it.
    /// </summary>
    private static void Loopback(
        MermaidBuilder mermaid,
        Context context,
        BizTalkSendPortModel sendPort,
        string sendPortId,
        string? targetId,
        string receivePortName)
    {
        // Both edge variants below share this label and pass true as the last argument.
        const string continuesIn = "continues in";

        // A receive port missing from the model leaves the match list empty, which leads to the
        // fallback edge.
        var receivePort = context.Model.ReceivePorts.FirstOrDefault(
            p => string.Equals(p.Name, receivePortName, StringComparison.OrdinalIgnoreCase));

        // The receive port's locations that match the send port's destination. When exactly one
        // does, the hand-off is drawn target -> location -> receive port.
        var loopback = sendPort.PrimaryTransport is null
            ? null
            : BizTalkRouteResolver.LoopbackKey(sendPort.PrimaryTransport.AdapterName, sendPort.PrimaryTransport.Address);

        // A location matches when the LoopbackKey of its adapter and address equals the send
        // port's key, compared ordinally. A send port without a primary transport has no key and
        // matches nothing.
        var source = receivePort is null || loopback is null
            ? new List<BizTalkReceiveLocationModel>()
            : receivePort.Locations
                .Where(l => string.Equals(
                    BizTalkRouteResolver.LoopbackKey(l.AdapterName, l.Address),
                    loopback,
                    StringComparison.Ordinal))
                .ToList();

        // Exactly one match is required. Zero or several matching locations, or a null target, all
        // fall through to the fallback, so only an unambiguous location is drawn.
        if (targetId is not null && source.Count == 1)
        {
            var receivePortNode = mermaid.Node("rp:" + receivePort!.Name, receivePort.Name, MermaidShape.Box, receivePort.ApplicationName);
            var locationNode = mermaid.Node("rl:" + source[0].Name, source[0].Name, MermaidShape.Parallelogram, receivePort.ApplicationName);
            mermaid.Edge(locationNode, receivePortNode, source[0].AdapterName, false);
            mermaid.Edge(targetId, locationNode, continuesIn, true);
            return;
        }

        // The shared location could not be named, so the send port is linked to the receive port instead.
        var receivePortNodeFallback = mermaid.Node("rp:" + receivePortName, receivePortName, MermaidShape.Box, receivePort?.ApplicationName);
        mermaid.Edge(sendPortId, receivePortNodeFallback, continuesIn, true);
    }

    private static string? Target(MermaidBuilder mermaid, BizTalkSendPortModel sendPort, string sendPortId)
    {
        // A dynamic port gets its own target node keyed by the send port name, because it has no
        // fixed address to share.
        if (sendPort.IsDynamic)
        {
            var dynamic = mermaid.Node("target:dynamic:" + sendPort.Name, "dynamic", MermaidShape.Cylinder);
            mermaid.Edge(sendPortId, dynamic, null, false);
            return dynamic;
        }

        // Null means no target was drawn. Callers test for it before drawing anything that starts
        // at the target.
        if (sendPort.PrimaryTransport is null)
        {
            return null;
        }

        // The label is the adapter, a colon and the address, or the adapter alone when the address
        // is empty. For example, adapter A with address X gives A: X.
        var label = string.IsNullOrEmpty(sendPort.PrimaryTransport.Address)
            ? sendPort.PrimaryTransport.AdapterName ?? string.Empty
            : (sendPort.PrimaryTransport.AdapterName ?? string.Empty) + ": " + sendPort.PrimaryTransport.Address;
        // The id is built from adapter and address only, so two send ports that deliver to the
        // same adapter and address yield the same target id.
        var targetNode = mermaid.Node(
            "target:" + (sendPort.PrimaryTransport.AdapterName ?? string.Empty) + ":" + (sendPort.PrimaryTransport.Address ?? string.Empty),
            label,
            MermaidShape.Cylinder);
        mermaid.Edge(sendPortId, targetNode, null, false);
        return targetNode;
    }

    /// <summary>
    /// Only routes that came from a numbered filter group get a label. The label is that branch
    /// with its receive port clause removed, or null when nothing else remains.
    /// </summary>
    private static string? RouteLabel(BizTalkRouteModel route)
    {
        return route.FilterGroupIndex is null ? null : BranchLabel(route.FilterText);
    }

    /// <summary>
    /// The label of the edge into an orchestration: the logical port, or "direct" for a direct binding,
    /// followed by its activation condition.
    /// </summary>
    private static string? OrchestrationEdgeLabel(BizTalkRouteModel route)
    {
        // For example, logical port P with one branch BTS.ReceivePortName == R AND BTS.MessageType
        // == M gives P: MessageType == M. A direct-bound port with three branches gives direct: 3
        // filter branches. A route with no branches gives the port name alone.
        string port = route.IsDirectBound ? "direct" : route.PortName;

        string? condition = route.ActivationFilter.Groups.Count switch
        {
            0 => null,
            1 => BranchLabel(route.ActivationFilter.Groups[0].Text),
            _ => string.Format(
                CultureInfo.InvariantCulture,
                "{0} filter branches",
                route.ActivationFilter.Groups.Count),
        };

        return condition is null ? port : port + ": " + condition;
    }

    /// <summary>
    /// A filter branch with the clause that names the receive port removed and the "BTS." prefix dropped;
    /// null when nothing remains.
    /// </summary>
    private static string? BranchLabel(string? branchText)
    {
        var statements = new List<string>();
        // Splitting uses the exact, case-sensitive text " AND " and drops empty pieces. Null input
        // becomes an empty string and so yields null.
        foreach (var statement in (branchText ?? string.Empty).Split([" AND "], StringSplitOptions.RemoveEmptyEntries))
        {
            // The trailing space in the prefix limits the match to that exact property, not a
            // longer property name that starts the same way.
            if (statement.StartsWith("BTS.ReceivePortName ", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // Dropping four characters removes exactly the matched BTS. prefix, whatever its case.
            statements.Add(statement.StartsWith("BTS.", StringComparison.OrdinalIgnoreCase) ? statement[4..] : statement);
        }

        return statements.Count == 0 ? null : string.Join(" AND ", statements);
    }

    /// <summary>
    /// A <c>sequenceDiagram</c> of the flow. It complements the <c>graph</c> above: the graph shows the routing fabric,
    /// this shows the conversation between the applications. Capped at <see cref="SequenceRouteLimit"/>, because a
    /// ten-step sequence that is legible is worth more than a sixty-step one nobody follows.
    /// </summary>
    private static string Sequence(Context context)
    {
        // An empty selection yields an empty section rather than an empty diagram.
        if (context.Routes.Count == 0)
        {
            return string.Empty;
        }

        // Messages are buffered in lines until every participant is known. This lets all
        // participant declarations be written first, in first-use order and with their labels.
        var mermaid = new StringBuilder("```mermaid\nsequenceDiagram\n");
        var participants = new List<(string Id, string Label)>();
        // ids maps each (role, name) pair to the alias already issued. usedIds holds every alias,
        // so no two participants share one.
        var ids = new Dictionary<(string Role, string Name), string>();
        var usedIds = new HashSet<string>(StringComparer.Ordinal);

        string Participant(string role, string name)
        {
            if (ids.TryGetValue((role, name), out var existing))
            {
                return existing;
            }

            // A name can collide once we strip the characters Mermaid does not accept, and the same
            // name can appear as a sender and as a receive port. The role keeps those apart.
            var id = Alias(name);
            // The first participant for a name gets the bare alias, and later collisions try _2,
            // _3 and so on, for example pRP_In then pRP_In_2.
            for (var unique = 2; !usedIds.Add(id); unique++)
            {
                id = Alias(name) + "_" + unique.ToString(CultureInfo.InvariantCulture);
            }

            ids[(role, name)] = id;
            participants.Add((id, name));
            return id;
        }

        var lines = new List<string>();
        var drawn = 0;
        foreach (var route in context.Routes)
        {
            if (drawn >= SequenceRouteLimit)
            {
                break;
            }

            // Only the first existing source is drawn. A route with no existing source gets no
            // sender or receive-port messages, so its first message starts at the MessageBox.
            var source = route.Sources.FirstOrDefault(s => s.Exists)?.ReceivePortName;
            var port = source is null
                ? null
                : context.SourcePorts.FirstOrDefault(p => string.Equals(p.Name, source, StringComparison.OrdinalIgnoreCase));
            // The sender label lists the port's distinct adapters in ordinal order. Because
            // participants are keyed by label, routes through ports with the same adapter set
            // share one Sender participant.
            var adapters = port is null
                ? string.Empty
                : string.Join(", ", port.Locations
                    .Select(l => l.AdapterName)
                    .Where(a => !string.IsNullOrEmpty(a))
                    .Distinct(StringComparer.Ordinal)
                    .OrderBy(a => a, StringComparer.Ordinal));

            var subscriber = route.SubscriberName;

            var senderLabel = adapters.Length == 0 ? "Sender" : $"Sender ({adapters})";
            var sender = Participant("sender", senderLabel);
            string? source_id = null;
            if (source is not null)
            {
                source_id = Participant("source", source);
                lines.Add("    " + sender + "->>" + source_id + ": message arrives");
            }

            // MessageBox is requested on every route but created once, because the (role, name)
            // key returns the existing alias.
            var messageBox = Participant("MessageBox", "MessageBox");
            if (source_id is not null)
            {
                lines.Add("    " + source_id + "->>" + messageBox + ": publishes to MessageBox");
            }

            var recipient = Participant("subscriber", subscriber);
            lines.Add("    " + messageBox + "->>" + recipient + ": " +
                (route.SubscriberKind == BizTalkRouteSubscriberKind.Orchestration ? "activates orchestration" : "routed by filter"));

            // Non-orchestration subscribers forward to one Target participant shared by all
            // routes, labelled with that route's outbound adapters. Orchestrations stop at their
            // activation.
            if (route.SubscriberKind != BizTalkRouteSubscriberKind.Orchestration)
            {
                var target = Participant("Target", "Target");
                lines.Add("    " + recipient + "->>" + target + ": " + string.Format(CultureInfo.InvariantCulture, "transmits ({0})", string.Join(", ", route.OutboundAdapterNames)));

                if (route.ContinuesInReceivePortName is not null)
                {
                    lines.Add("    Note over " + target + ": " + string.Format(CultureInfo.InvariantCulture, "continues in {0}", route.ContinuesInReceivePortName));
                }
            }

            // drawn counts routes processed, not messages written, so the limit applies to routes.
            drawn++;
        }

        foreach (var (id, label) in participants)
        {
            // Newlines in a label would break the participant line, so they become spaces.
            mermaid.Append("    participant ").Append(id).Append(" as ").Append(label.Replace("\n", " ")).Append('\n');
        }

        foreach (var line in lines)
        {
            mermaid.Append(line).Append('\n');
        }

        // Routes beyond the limit are reported as a single Mermaid %% line inside the diagram
        // block, carrying the number of undrawn routes.
        if (context.Routes.Count > drawn)
        {
            mermaid.Append("    ").Append(string.Format(CultureInfo.InvariantCulture, "%% {0} more routes follow the same pattern", context.Routes.Count - drawn)).Append('\n');
        }

        mermaid.Append("```");
        return mermaid.ToString();
    }

    private static string Alias(string name)
    {
        // The leading p makes every id begin with a letter. Each character that is not a letter or
        // digit becomes an underscore, so RP In.1 gives pRP_In_1.
        var builder = new StringBuilder("p");
        foreach (var c in name)
        {
            builder.Append(char.IsLetterOrDigit(c) ? c : '_');
        }

        return builder.ToString();
    }

    private static string Receive(Context context)
    {
        var builder = new StringBuilder();
        // Each source port gets a heading, followed by whatever IncludeOrFacts returns for it.
        foreach (var port in context.SourcePorts)
        {
            builder.Append("### ").Append(BizTalkMarkdown.Cell(port.Name)).Append("\n\n");
            builder.Append(context.IncludeOrFacts(BizTalkBuildingBlockKind.ReceivePort, port.Name)).Append("\n\n");
        }

        // A source port the filter names but the group does not define: say so once per name.
        foreach (var missing in context.Routes
                     .SelectMany(r => r.Sources)
                     .Where(s => !s.Exists)
                     .Select(s => s.ReceivePortName)
                     .Distinct(StringComparer.Ordinal)
                     .OrderBy(n => n, StringComparer.Ordinal))
        {
            // Missing names are sorted ordinally and may be the only output. They can appear even
            // when no source port was found.
            builder.Append(string.Format(
                CultureInfo.InvariantCulture,
                "Receive port **{0}** is named by the filter but does not exist in this BizTalk group.",
                BizTalkMarkdown.Cell(missing))).Append("\n\n");
        }

        // The fallback sentence appears only when there were neither source ports nor missing
        // names.
        return builder.Length == 0
            ? "No route of this selection has a resolvable source receive port."
            : BizTalkMarkdown.Finish(builder);
    }

    private static string Routing(Context context)
    {
        var builder = new StringBuilder();
        // The intro sentence is always written, so this section never falls back to an
        // empty-message text.
        builder.Append("One line per route: the subscriber, then the filter branch that routes to it. Statements within a branch are combined with **and**.").Append("\n\n");

        // A correlated receive reached by several routes is listed once.
        var waitsListed = new HashSet<string>(StringComparer.Ordinal);
        // Routes come in Context order, sorted by id. Each produces one bullet line, followed by
        // optional indented sub-lines.
        foreach (var route in context.Routes)
        {
            builder.Append("- **").Append(BizTalkMarkdown.Cell(route.SubscriberName)).Append("** (").Append(KindLabel(route.SubscriberKind)).Append("): ");

            if (route.SubscriberKind == BizTalkRouteSubscriberKind.Orchestration)
            {
                // The subscription at the Activate Shape is the port (or the direct binding), the message type,
                // and any filter statements at the Receive Shape.
                var port = route.Sources.Count > 0
                    ? string.Join(", ", route.Sources.Select(s => "**" + BizTalkMarkdown.Cell(s.ReceivePortName) + "**"))
                    : route.ActivationMessageTypes.Count > 0
                        ? string.Format(
                            CultureInfo.InvariantCulture,
                            "message type {0}",
                            string.Join(", ", route.ActivationMessageTypes.Select(BizTalkMarkdown.Code)))
                        : "direct-bound: the source cannot be resolved from configuration";

                // Receive shape names are joined once and reused by the one-shape and many-shape
                // wordings. With no shapes, the shape clause is left out.
                var shapes = string.Join(", ", route.ActivatingReceiveShapes.Select(s => "**" + BizTalkMarkdown.Cell(s) + "**"));

                builder.Append(
                    route.ActivatingReceiveShapes.Count switch
                    {
                        0 => string.Format(
                            CultureInfo.InvariantCulture,
                            "logical port **{0}**, activated by {1}",
                            BizTalkMarkdown.Cell(route.PortName),
                            port),
                        1 => string.Format(
                            CultureInfo.InvariantCulture,
                            "logical port **{0}**, Receive shape {1}, activated by {2}",
                            BizTalkMarkdown.Cell(route.PortName),
                            shapes,
                            port),
                        _ => string.Format(
                            CultureInfo.InvariantCulture,
                            "logical port **{0}**, Receive shapes {1}, activated by {2}",
                            BizTalkMarkdown.Cell(route.PortName),
                            shapes,
                            port),
                    });

                // A single branch is shown inline; several are listed below, and collapsing them would
                // overstate the subscription as an unconditional port subscription.
                if (route.ActivationFilter.Groups.Count == 1)
                {
                    // Only a single branch is inlined here. With several branches, the count
                    // phrase and one sub-line per branch are written after the findings
                    // parenthetical.
                    builder.Append(string.Format(
                        CultureInfo.InvariantCulture,
                        ", when {0}",
                        Statements(route.ActivationFilter.Groups[0])));
                }
            }
            else
            {
                // The branch's statements when its number lies within the filter's groups, otherwise the route's
                // filter text.
                var filter = FilterOf(context, route);
                // FilterGroupIndex is used only when it falls inside the filter's group list. An
                // index past the end, a missing filter or a missing index all fall back to the
                // route's raw filter text.
                var group = filter is not null && route.FilterGroupIndex is { } number && number < filter.Groups.Count
                    ? filter.Groups[number]
                    : null;
                builder.Append(group is null ? BizTalkMarkdown.Cell(route.FilterText) : Statements(group));
            }

            // The exceptions share one parenthetical, separated by semicolons.
            var findings = new List<string>();
            // A send-side route that matches on message type alone and has no known publishing
            // orchestration is flagged. The same test drives the matching bullet in Findings.
            if (route.IsMessageTypeOnly
                && route.SubscriberKind != BizTalkRouteSubscriberKind.Orchestration
                && route.PublishingOrchestrations.Count == 0)
            {
                findings.Add("no receive port in the filter: the publisher cannot be resolved from configuration");
            }

            var isOrchestration = route.SubscriberKind == BizTalkRouteSubscriberKind.Orchestration;
            // When no reason is recorded, a default wording stands in.
            if (isOrchestration && !route.ActivationFilterKnown)
            {
                findings.Add(string.Format(
                    CultureInfo.InvariantCulture,
                    "activation filter not read: {0}",
                    route.ActivationFilterNotReadReason ?? "the designer model was not read"));
            }

            if (route.IsDirectBound)
            {
                // A direct-bound Activate Shape subscribes to a message type; its publisher is whatever sends that
                // type, which configuration cannot name, so the name-matched source list is not a certainty.
                if (route.IsPublisherUnresolved || !route.ActivationFilterKnown)
                {
                    // With no sources, the note says the source is unknown. With sources, it says
                    // the list may be incomplete.
                    findings.Add(route.Sources.Count == 0
                        ? "direct-bound: the source cannot be resolved from configuration"
                        : "direct-bound: a filter branch names no receive port, so other publishers are possible");
                }
            }

            if (route.IsDynamicSendPort)
            {
                findings.Add("dynamic send port: the address is decided at run time");
            }

            if (route.HasStaleReceivePortName)
            {
                findings.Add("names a receive port that does not exist");
            }

            if (findings.Count > 0)
            {
                // All notes for the route go into one italic parenthetical after the subscription
                // text.
                builder.Append(" *(").Append(string.Join("; ", findings)).Append(")*");
            }

            // The count phrase follows the parenthetical, so its colon leads into the branch
            // sub-lines written next.
            if (isOrchestration && route.ActivationFilter.Groups.Count > 1)
            {
                builder.Append(string.Format(
                    CultureInfo.InvariantCulture,
                    ", when one of these {0} filter branches matches:",
                    route.ActivationFilter.Groups.Count));
            }

            builder.Append('\n');

            if (isOrchestration)
            {
                // waitsListed is shared across every route of this section, so a correlated
                // receive reached from two routes is listed only under the first.
                OrchestrationSubscriptionLines(builder, route, waitsListed);
            }

            // Each publishing orchestration gets its own sub-line, worded as certain or likely.
            foreach (var publisher in route.PublishingOrchestrations)
            {
                builder.Append("  - ").Append(PublishedBy(publisher)).Append('\n');
            }
        }

        // Selection ids that the index no longer resolves close the list, after all resolved
        // routes.
        foreach (var removedName in context.RemovedRouteIds)
        {
            builder.Append("- ").Append(string.Format(
                CultureInfo.InvariantCulture,
                "**{0}**: this route is no longer present in BizTalk.",
                BizTalkMarkdown.Cell(removedName))).Append('\n');
        }

        return BizTalkMarkdown.Finish(builder);
    }

    /// <summary>
    /// An orchestration's other subscriptions as indented lines under its own route: every filter branch that
    /// activates it (a single branch is already shown inline on the route's line), then every reception stated
    /// with a correlation set. Each group and each (correlation set, shape) is listed once — an orchestration has
    /// one Activate Shape, and the same receive can be reached twice.
    /// </summary>
    private static void OrchestrationSubscriptionLines(StringBuilder builder, BizTalkRouteModel route, HashSet<string> waitsListed)
    {
        // Branches are listed only when there are several, since a single branch was already
        // written inline.
        if (route.ActivationFilter.Groups.Count > 1)
        {
            foreach (var group in route.ActivationFilter.Groups)
            {
                builder.Append("  - ").Append(Statements(group)).Append('\n');
            }
        }

        // The key falls back to the short subscriber name when the full name is null. The key has
        // the form orchestration/set/shape.
        var orchestration = route.SubscriberFullName ?? route.SubscriberName;
        foreach (var receive in route.CorrelatedReceives)
        {
            // Add returns false for a key already present, which skips the duplicate.
            if (!waitsListed.Add(orchestration + "/" + receive.CorrelationSetName + "/" + receive.ShapeName))
            {
                continue;
            }

            builder.Append("  - ").Append(WaitsFor(receive)).Append('\n');
        }
    }

    private static string PublishedBy(BizTalkRoutePublisherModel publisher)
    {
        // An uncertain publisher is worded as likely and lists its MatchedProperties. A certain
        // publisher names only the orchestration, logical port and shape.
        if (!publisher.IsCertain)
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "Likely published by orchestration **{0}** (logical port **{1}**, Send shape {2}), which sets {3} on the message.",
                BizTalkMarkdown.Cell(publisher.OrchestrationName),
                BizTalkMarkdown.Cell(publisher.PortName),
                BizTalkMarkdown.Cell(publisher.ShapeName),
                string.Join(", ", publisher.MatchedProperties.Select(p => "**" + BizTalkMarkdown.Cell(p) + "**")));
        }

        return string.Format(
            CultureInfo.InvariantCulture,
            "Published by orchestration **{0}** (logical port **{1}**, Send shape {2}).",
            BizTalkMarkdown.Cell(publisher.OrchestrationName),
            BizTalkMarkdown.Cell(publisher.PortName),
            BizTalkMarkdown.Cell(publisher.ShapeName));
    }

    /// <summary>
    /// What a Receive Shape stated inside a correlated scope is waiting for, and how it is related to what the
    /// orchestration sends. The kind comes from configuration alone and never claims that a peer shares it.
    /// </summary>
    private static string WaitsFor(BizTalkOrchestrationCorrelatedReceiveModel receive)
    {
        // Without a message type the text says a message. Without properties, the correlation set
        // name stands in for the key.
        var message = string.IsNullOrEmpty(receive.MessageTypeFullName)
            ? "a message"
            : BizTalkMarkdown.Code(receive.MessageTypeFullName);
        var key = receive.Properties.Count > 0
            ? string.Join(", ", receive.Properties.Select(p => "**" + BizTalkMarkdown.Cell(p) + "**"))
            : string.Format(CultureInfo.InvariantCulture, "correlation set {0}", BizTalkMarkdown.Cell(receive.CorrelationSetName));
        var set = BizTalkMarkdown.Cell(receive.CorrelationSetName);

        // In the parallel convoy and default wordings, the initializer list is argument {1} but
        // appears before the set name in the sentence. The parallel convoy names
        // OtherInitializers, and any kind other than the two convoys is worded as a reply.
        string relation = receive.Kind switch
        {
            BizTalkCorrelationKind.SequentialConvoy => string.Format(
                CultureInfo.InvariantCulture,
                "the next message of a sequential convoy (correlation set {0}, initialized by {1})",
                set,
                Join(receive.InitializedBy)),
            BizTalkCorrelationKind.ParallelConvoy => string.Format(
                CultureInfo.InvariantCulture,
                "the other message of a parallel convoy, when {1} arrived first (correlation set {0})",
                set,
                Join(receive.OtherInitializers())),
            _ => string.Format(
                CultureInfo.InvariantCulture,
                "the reply to what {1} sent (correlation set {0})",
                set,
                Join(receive.InitializedBy)),
        };

        return string.Format(
            CultureInfo.InvariantCulture,
            "Also waits for {0} on logical port **{1}** (Receive shape {2}), correlated on {3}: {4}.",
            message,
            BizTalkMarkdown.Cell(receive.PortName),
            BizTalkMarkdown.Cell(receive.ShapeName),
            key,
            relation);
    }

    private static string Statements(BizTalkFilterGroupModel group)
    {
        // Each statement renders as property, operator symbol and value, and statements are joined
        // by a bold and. A null value leaves just the property and operator, so A == 1 and B != 2
        // become two statements with one joiner between them.
        return string.Join(" **and** ", group.Statements.Select(
            s => "**" + BizTalkMarkdown.Cell(s.Property) + "** " + s.OperatorSymbol + (s.Value is null ? string.Empty : " " + BizTalkMarkdown.Cell(s.Value))));
    }

    private static BizTalkFilterModel? FilterOf(Context context, BizTalkRouteModel route)
    {
        // Only send ports and send port groups carry a filter here. Lookups are case-insensitive
        // by name and yield null when the subscriber is not in the model.
        switch (route.SubscriberKind)
        {
            case BizTalkRouteSubscriberKind.SendPort:
                return context.Model.SendPorts.FirstOrDefault(
                    p => string.Equals(p.Name, route.SubscriberName, StringComparison.OrdinalIgnoreCase))?.Filter;
            case BizTalkRouteSubscriberKind.SendPortGroup:
                return context.Model.SendPortGroups.FirstOrDefault(
                    g => string.Equals(g.Name, route.SubscriberName, StringComparison.OrdinalIgnoreCase))?.Filter;
            default:
                return null;
        }
    }

    private static string Processing(Context context)
    {
        var builder = new StringBuilder();

        // Orchestrations come first, each under its own heading with its IncludeOrFacts content.
        var orchestrations = context.Orchestrations.ToList();
        if (orchestrations.Count > 0)
        {
            builder.Append("**").Append("Orchestrations").Append("**\n\n");
            foreach (var orchestration in orchestrations)
            {
                builder.Append("### ").Append(BizTalkMarkdown.Cell(orchestration.Name)).Append("\n\n");
                builder.Append(context.IncludeOrFacts(BizTalkBuildingBlockKind.Orchestration, orchestration.FullName)).Append("\n\n");
            }
        }

        var rows = new List<IReadOnlyList<string>>();
        var seen = new HashSet<string>(StringComparer.Ordinal);

        // Receive port maps are gathered inbound first, then outbound. Send port maps are gathered
        // outbound first, then inbound. Receive ports are visited before send ports, all in their
        // sorted Context order.
        foreach (var port in context.SourcePorts)
        {
            foreach (var map in port.InboundMaps.Concat(port.OutboundMaps))
            {
                AddMapRow(context, rows, seen, map.MapFullName, "Receive port " + port.Name);
            }
        }

        foreach (var sendPort in context.SendPorts)
        {
            foreach (var map in sendPort.OutboundMaps.Concat(sendPort.InboundMaps))
            {
                AddMapRow(context, rows, seen, map.MapFullName, "Send port " + sendPort.Name);
            }
        }

        if (rows.Count > 0)
        {
            builder.Append("**").Append("Maps").Append("**\n\n");
            BizTalkMarkdown.Table(builder, ["Map", "Source schema", "Target schema", "Used by"], rows);
        }

        // The fallback applies only when there are neither orchestrations nor maps.
        return builder.Length == 0
            ? "No orchestration takes part in this selection and no map is applied on its ports."
            : BizTalkMarkdown.Finish(builder);
    }

    private static void AddMapRow(Context context, List<IReadOnlyList<string>> rows, HashSet<string> seen, string mapFullName, string usedBy)
    {
        // The key is the map name plus the port label. One map used on two ports therefore gives
        // two rows, while a repeat on the same port is dropped.
        if (!seen.Add(mapFullName + "|" + usedBy))
        {
            return;
        }

        // The map is matched exactly and case-sensitively on its full name. An unknown map still
        // gets a row, with its schema cells built from null.
        var map = context.Model.Maps.FirstOrDefault(m => string.Equals(m.FullName, mapFullName, StringComparison.Ordinal));
        rows.Add(
        [
            BizTalkMarkdown.Code(mapFullName),
            BizTalkMarkdown.Code(map?.SourceSchema),
            BizTalkMarkdown.Code(map?.TargetSchema),
            BizTalkMarkdown.Cell(usedBy),
        ]);
    }

    private static string Send(Context context)
    {
        var builder = new StringBuilder();
        // Send ports include direct subscribers, members of subscribed groups and ports bound from
        // selected orchestrations, as gathered by Context.
        foreach (var sendPort in context.SendPorts)
        {
            builder.Append("### ").Append(BizTalkMarkdown.Cell(sendPort.Name)).Append("\n\n");
            builder.Append(context.IncludeOrFacts(BizTalkBuildingBlockKind.SendPort, sendPort.Name)).Append("\n\n");
        }

        return builder.Length == 0 ? "No send port takes part in this selection." : BizTalkMarkdown.Finish(builder);
    }

    private static string Operations(Context context)
    {
        var hosts = new SortedSet<string>(StringComparer.Ordinal);
        var tracking = new SortedSet<string>(StringComparer.Ordinal);
        var failedRouting = new SortedSet<string>(StringComparer.Ordinal);
        var stopsOnFailure = new SortedSet<string>(StringComparer.Ordinal);
        var retry = new SortedSet<string>(StringComparer.Ordinal);

        // Hosts are collected from receive locations, from each send port's primary transport and
        // from orchestrations. The sorted sets merge duplicates.
        foreach (var port in context.SourcePorts)
        {
            foreach (var location in port.Locations.Where(l => l.HostName is not null))
            {
                hosts.Add(location.HostName!);
            }

            if (port.IsTrackingEnabled)
            {
                tracking.Add(port.Name);
            }

            if (port.RoutesFailedMessages)
            {
                failedRouting.Add(port.Name);
            }
        }

        foreach (var sendPort in context.SendPorts)
        {
            if (sendPort.PrimaryTransport?.HostName is not null)
            {
                hosts.Add(sendPort.PrimaryTransport.HostName);
            }

            if (sendPort.IsTrackingEnabled)
            {
                tracking.Add(sendPort.Name);
            }

            if (sendPort.RoutesFailedMessages)
            {
                failedRouting.Add(sendPort.Name);
            }

            if (sendPort.StopsSendingOnFailure)
            {
                stopsOnFailure.Add(sendPort.Name);
            }

            // Retry is written for each send port with a primary transport, as count times
            // minutes. For example, 3 retries at 5 minutes gives SP: 3 × 5 min. Entries sort by
            // their full text, so by port name first.
            if (sendPort.PrimaryTransport is not null)
            {
                retry.Add(sendPort.Name + ": " + string.Format(
                    CultureInfo.InvariantCulture,
                    "{0} × {1} min",
                    sendPort.PrimaryTransport.RetryCount,
                    sendPort.PrimaryTransport.RetryIntervalMinutes));
            }
        }

        foreach (var orchestration in context.Orchestrations.Where(o => o.HostName is not null))
        {
            hosts.Add(orchestration.HostName!);
        }

        var builder = new StringBuilder();
        BizTalkMarkdown.Properties(
            builder,
            [
                new KeyValuePair<string, string>("Hosts", Join(hosts)),
                new KeyValuePair<string, string>("Tracking enabled on", Join(tracking)),
                new KeyValuePair<string, string>("Failed message routing on", Join(failedRouting)),
                new KeyValuePair<string, string>("Stops on failure", Join(stopsOnFailure)),
                new KeyValuePair<string, string>("Retry", Join(retry)),
            ]);
        // A fixed closing sentence is appended after the property block.
        builder.Append('\n').Append("The linked Gallerel Resources and Log Views are listed in the Relationships panel of this Article.").Append('\n');

        return BizTalkMarkdown.Finish(builder);
    }

    private static string Neighbours(Context context)
    {
        var builder = new StringBuilder();

        // Route ids already in the selection are excluded, so only other subscribers of the same
        // receive ports remain.
        var references = new HashSet<string>(context.Routes.Select(r => r.Id), StringComparer.Ordinal);
        var neighbours = new List<BizTalkRouteModel>();
        foreach (var port in context.SourcePorts)
        {
            foreach (var neighbour in context.Index.FromReceivePort(port.Name))
            {
                // The list check stops a route that is reached from two source ports from being
                // listed twice.
                if (!references.Contains(neighbour.Id) && !neighbours.Contains(neighbour))
                {
                    neighbours.Add(neighbour);
                }
            }
        }

        if (neighbours.Count > 0)
        {
            builder.Append("**").Append("Other subscribers of the same receive ports").Append("**\n\n");
            // Routes are grouped per subscriber by kind, full name or name, and application.
            // Groups are ordered by application, then subscriber name, then full name.
            foreach (var group in neighbours
                         .GroupBy(r => (r.SubscriberKind, Fullname: r.SubscriberFullName ?? r.SubscriberName, Application: r.SubscriberApplicationName ?? string.Empty))
                         .OrderBy(g => g.Key.Application, StringComparer.Ordinal)
                         .ThenBy(g => g.First().SubscriberName, StringComparer.Ordinal)
                         .ThenBy(g => g.Key.Fullname, StringComparer.Ordinal))
            {
                // Within a group, routes are sorted by id. The first route supplies the display
                // name, and a route count is added when there are several.
                var sample = group.OrderBy(r => r.Id, StringComparer.Ordinal).ToList();

                var articles = new List<KeyValuePair<string, string>>();
                foreach (var route in sample)
                {
                    // Articles documenting any route of the group are collected and de-duplicated
                    // by key, in first-seen order.
                    foreach (var article in context.References.IntegrationArticlesForRoute(route.Id))
                    {
                        if (!articles.Any(a => string.Equals(a.Key, article.Key, StringComparison.Ordinal)))
                        {
                            articles.Add(article);
                        }
                    }
                }

                var others = articles.Count == 0
                    ? "not documented yet"
                    : string.Format(
                        CultureInfo.InvariantCulture,
                        "documented in {0}",
                        string.Join(", ", articles.Select(a => BizTalkMarkdown.ArticleLink(a.Value, a.Key))));

                // The listed receive ports are those of the whole group, distinct and sorted, not
                // only the selection's own ports.
                var receivedOn = string.Join(
                    ", ",
                    group.SelectMany(r => r.Sources).Select(s => s.ReceivePortName).Distinct(StringComparer.Ordinal).OrderBy(n => n, StringComparer.Ordinal).Select(BizTalkMarkdown.Cell));

                builder.Append("- **").Append(BizTalkMarkdown.Cell(sample[0].SubscriberName)).Append("** (")
                    .Append(KindLabel(group.Key.SubscriberKind)).Append(", ")
                    .Append(BizTalkMarkdown.Cell(group.Key.Application));
                if (sample.Count > 1)
                {
                    builder.Append(", ").Append(string.Format(CultureInfo.InvariantCulture, "{0} routes", sample.Count));
                }

                builder.Append(") ← ").Append(receivedOn).Append(": ").Append(others).Append('\n');
            }

            builder.Append('\n');
        }

        // Continues-in targets are distinct receive port names, each linked to its entry point
        // article slug.
        var continues = context.Routes
            .Where(r => r.ContinuesInReceivePortName is not null)
            .Select(r => r.ContinuesInReceivePortName!)
            .Distinct(StringComparer.Ordinal)
            .OrderBy(n => n, StringComparer.Ordinal)
            .ToList();
        if (continues.Count > 0)
        {
            builder.Append("**").Append("Continues in").Append("**\n\n");
            foreach (var name in continues)
            {
                builder.Append("- ").Append(BizTalkMarkdown.ArticleLink(name, context.References.EntryPointArticleSlug(name))).Append('\n');
            }

            builder.Append('\n');
        }

        var applications = new SortedSet<string>(StringComparer.Ordinal);
        // Referenced applications are merged from every subscriber application that the model
        // contains under that exact name. Null application names are filtered out first.
        foreach (var applicationName in context.Routes
                     .Select(r => r.SubscriberApplicationName)
                     .Where(a => a is not null)
                     .Distinct(StringComparer.Ordinal)!)
        {
            var application = context.Model.Applications.FirstOrDefault(
                a => string.Equals(a.Name, applicationName, StringComparison.Ordinal));
            if (application is not null)
            {
                applications.UnionWith(application.ReferencedApplicationNames);
            }
        }

        if (applications.Count > 0)
        {
            builder.Append("**").Append("Referenced applications").Append("**\n\n");
            foreach (var name in applications)
            {
                builder.Append("- ").Append(BizTalkMarkdown.Cell(name)).Append('\n');
            }
        }

        // The fallback sentence speaks only of neighbours, but it is used only when all three
        // lists are empty.
        return builder.Length == 0
            ? "No other subscriber shares a receive port with this selection."
            : BizTalkMarkdown.Finish(builder);
    }

    private static string Findings(Context context, out int count)
    {
        var findings = new List<string>();
        // Findings mirror the notes in Routing but name the route id. There is one bullet each, in
        // route order, followed by removed routes.
        foreach (var route in context.Routes)
        {
            if (route.IsMessageTypeOnly
                && route.SubscriberKind != BizTalkRouteSubscriberKind.Orchestration
                && route.PublishingOrchestrations.Count == 0)
            {
                findings.Add(string.Format(
                    CultureInfo.InvariantCulture,
                    "Route **{0}** subscribes on message type only; its publisher cannot be resolved from configuration.",
                    BizTalkMarkdown.Cell(route.Id)));
            }

            // Every likely publisher of a route gives its own finding.
            foreach (var publisher in route.PublishingOrchestrations.Where(p => !p.IsCertain))
            {
                findings.Add(string.Format(
                    CultureInfo.InvariantCulture,
                    "Route **{0}** is likely published by orchestration **{1}**, which sets {2}; configuration cannot prove the values match.",
                    BizTalkMarkdown.Cell(route.Id),
                    BizTalkMarkdown.Cell(publisher.OrchestrationName),
                    string.Join(", ", publisher.MatchedProperties.Select(p => "**" + BizTalkMarkdown.Cell(p) + "**"))));
            }

            if (route.SubscriberKind == BizTalkRouteSubscriberKind.Orchestration && !route.ActivationFilterKnown)
            {
                findings.Add(string.Format(
                    CultureInfo.InvariantCulture,
                    "The activation filter and correlated receives of orchestration **{1}** (logical port **{0}**) were not read: {2}. The route shows the message type only.",
                    BizTalkMarkdown.Cell(route.PortName),
                    BizTalkMarkdown.Cell(route.SubscriberName),
                    route.ActivationFilterNotReadReason ?? "the designer model was not read"));
            }

            if (route.IsDirectBound)
            {
                // A direct-bound Activate Shape subscribes to a message type; its publisher is whatever sends that
                // type, which configuration cannot name, so the name-matched source list is not a certainty.
                if (route.IsPublisherUnresolved || !route.ActivationFilterKnown)
                {
                    findings.Add(route.Sources.Count == 0
                        ? string.Format(
                            CultureInfo.InvariantCulture,
                            "Logical port **{0}** of orchestration **{1}** is direct-bound; its source cannot be resolved from configuration.",
                            BizTalkMarkdown.Cell(route.PortName),
                            BizTalkMarkdown.Cell(route.SubscriberName))
                        : string.Format(
                            CultureInfo.InvariantCulture,
                            "Logical port **{0}** of orchestration **{1}** is direct-bound and a branch of its filter names no receive port; other publishers are possible.",
                            BizTalkMarkdown.Cell(route.PortName),
                            BizTalkMarkdown.Cell(route.SubscriberName)));
                }
            }

            // Each missing source receive port of a route is reported separately, so a name
            // missing from two routes gives two findings.
            foreach (var source in route.Sources.Where(s => !s.Exists))
            {
                findings.Add(string.Format(
                    CultureInfo.InvariantCulture,
                    "Route **{0}** names receive port **{1}**, which does not exist in this group.",
                    BizTalkMarkdown.Cell(route.Id),
                    BizTalkMarkdown.Cell(source.ReceivePortName)));
            }

            if (route.IsDynamicSendPort)
            {
                findings.Add(string.Format(
                    CultureInfo.InvariantCulture,
                    "Send port **{0}** is dynamic; the target address is decided at run time.",
                    BizTalkMarkdown.Cell(route.SubscriberName)));
            }
        }

        foreach (var removed in context.RemovedRouteIds)
        {
            findings.Add(string.Format(
                CultureInfo.InvariantCulture,
                "Route **{0}** of the selection is no longer present in BizTalk.",
                BizTalkMarkdown.Cell(removed)));
        }

        // The count is set before the empty check, so a selection without findings still reports
        // zero.
        count = findings.Count;
        if (findings.Count == 0)
        {
            return "No findings.";
        }

        var builder = new StringBuilder();
        foreach (var finding in findings)
        {
            builder.Append("- ").Append(finding).Append('\n');
        }

        return BizTalkMarkdown.Finish(builder);
    }

    private static string KindLabel(BizTalkRouteSubscriberKind kind)
    {
        // Any kind other than the two send port kinds is labelled orchestration.
        return kind switch
        {
            BizTalkRouteSubscriberKind.SendPort => "send port",
            BizTalkRouteSubscriberKind.SendPortGroup => "send port group",
            _ => "orchestration",
        };
    }

    private static string Join(IEnumerable<string> values)
    {
        // Null and empty values are skipped. With nothing left, the cell reads None.
        var cells = values.Where(v => !string.IsNullOrEmpty(v)).Select(BizTalkMarkdown.Cell).ToList();
        return cells.Count == 0 ? "None" : string.Join(", ", cells);
    }

    /// <summary>
    /// Built once per render in its constructor. The section methods read its lists and share its
    /// scope.
    /// </summary>
    private sealed class Context
    {
        public Context(
            BizTalkEnvironmentModel model,
            BizTalkRouteIndex index,
            BizTalkIntegrationSelection selection,
            BizTalkRenderOptions options,
            IBizTalkDocumentReferences references)
        {
            Model = model;
            Index = index;
            Selection = selection;
            Options = options;
            References = references;

            // Each selection id is looked up in the index. Unknown ids are kept in RemovedRouteIds
            // in selection order, and a route listed twice is added once.
            foreach (var routeId in selection.RouteIds)
            {
                var route = index.Find(routeId);
                if (route is null)
                {
                    RemovedRouteIds.Add(routeId);
                    continue;
                }

                if (!Routes.Contains(route))
                {
                    Routes.Add(route);
                }
            }

            // An ordinal sort by id gives every section the same route order, regardless of how
            // the selection listed the routes.
            Routes.Sort((a, b) => string.CompareOrdinal(a.Id, b.Id));

            // The name dictionaries are case-insensitive. If two ports differ only by case, the
            // later one in the model replaces the earlier.
            var receivePorts = new Dictionary<string, BizTalkReceivePortModel>(StringComparer.OrdinalIgnoreCase);
            foreach (var port in model.ReceivePorts)
            {
                receivePorts[port.Name] = port;
            }

            var sendPorts = new Dictionary<string, BizTalkSendPortModel>(StringComparer.OrdinalIgnoreCase);
            foreach (var port in model.SendPorts)
            {
                sendPorts[port.Name] = port;
            }

            var orchestrations = new Dictionary<string, BizTalkOrchestrationModel>(StringComparer.OrdinalIgnoreCase);
            foreach (var orchestration in model.Orchestrations)
            {
                orchestrations[orchestration.FullName] = orchestration;
            }

            foreach (var route in Routes)
            {
                foreach (var source in route.Sources)
                {
                    // Only sources that exist and are found by name become source ports, each
                    // added once.
                    if (source.Exists && receivePorts.TryGetValue(source.ReceivePortName, out var port) && !SourcePorts.Contains(port))
                    {
                        SourcePorts.Add(port);
                    }
                }

                switch (route.SubscriberKind)
                {
                    case BizTalkRouteSubscriberKind.SendPort:
                        if (sendPorts.TryGetValue(route.SubscriberName, out var sendPort) && !SendPorts.Contains(sendPort))
                        {
                            SendPorts.Add(sendPort);
                        }

                        break;

                    case BizTalkRouteSubscriberKind.SendPortGroup:
                        var group = model.SendPortGroups.FirstOrDefault(
                            g => string.Equals(g.Name, route.SubscriberName, StringComparison.OrdinalIgnoreCase));
                        if (group is not null)
                        {
                            // The group is recorded in the scope through AddNotShown. Its member
                            // send ports join SendPorts when the model has them.
                            Scope.AddNotShown("Send port group", group.Name);
                            foreach (var member in group.SendPortNames)
                            {
                                if (sendPorts.TryGetValue(member, out var memberPort) && !SendPorts.Contains(memberPort))
                                {
                                    SendPorts.Add(memberPort);
                                }
                            }
                        }

                        break;

                    case BizTalkRouteSubscriberKind.Orchestration:
                        // An orchestration reached by several routes is added once, and its bound
                        // send ports are gathered on that first visit only.
                        if (orchestrations.TryGetValue(route.SubscriberFullName, out var orchestration) && !Orchestrations.Contains(orchestration))
                        {
                            Orchestrations.Add(orchestration);
                            foreach (var port in orchestration.Ports)
                            {
                                if (port.Polarity == BizTalkPortPolarity.Send
                                    && port.BoundSendPortName is not null
                                    && sendPorts.TryGetValue(port.BoundSendPortName, out var boundSendPort)
                                    && !SendPorts.Contains(boundSendPort))
                                {
                                    SendPorts.Add(boundSendPort);
                                }
                            }
                        }

                        break;
                }
            }

            // The final ordinal sorts make the port and orchestration lists independent of the
            // order in which routes added them.
            SourcePorts.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));
            SendPorts.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));
            Orchestrations.Sort((a, b) => string.CompareOrdinal(a.FullName, b.FullName));
        }

        public BizTalkEnvironmentModel Model { get; }

        public BizTalkRouteIndex Index { get; }

        public BizTalkIntegrationSelection Selection { get; }

        public BizTalkRenderOptions Options { get; }

        public IBizTalkDocumentReferences References { get; }

        public BizTalkSensitiveScope Scope { get; } = new();

        public List<BizTalkRouteModel> Routes { get; } = [];

        public List<string> RemovedRouteIds { get; } = [];

        public List<BizTalkReceivePortModel> SourcePorts { get; } = [];

        public List<BizTalkSendPortModel> SendPorts { get; } = [];

        public List<BizTalkOrchestrationModel> Orchestrations { get; } = [];

        /// <summary>
        /// Searches only the Context's send ports, case-insensitively. A send port that exists in
        /// the model but lies outside this selection returns null.
        /// </summary>
        public BizTalkSendPortModel? SendPort(string name)
        {
            return SendPorts.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Forwards to the building-block renderer with this Context's model, index, options,
        /// references and shared scope.
        /// </summary>
        public string IncludeOrFacts(BizTalkBuildingBlockKind kind, string artifactName)
        {
            return BizTalkBuildingBlockRenderer.IncludeOrFacts(Model, Index, kind, artifactName, Options, References, Scope);
        }
    }
}
