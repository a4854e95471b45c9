/*
 * Produces the overview page for one application of a BizTalk group as four content sections plus
 * a generation-information section. Render fills in defaults for missing arguments and builds one
 * Context that filters the group model down to what the application owns. It then calls Summary,
 * Dependencies, Flows and Findings in turn, and each of them reads only that shared Context.
 * Ownership everywhere is a case-insensitive match of an artefact's application name against the
 * resolved name, so one rule decides which ports, routes and dependencies count. The model hash
 * covers the four content sections only, because the generation-information section that receives
 * it is appended afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Gallerel.Libraries.Core.BizTalk.Articles.Rendering
{
    /// <summary>
    /// Renders the Application Overview: the page a support person opens first when
    /// one application's queue is filling up.
    /// </summary>
    public static class BizTalkApplicationOverviewRenderer
    {
        /// <summary>
        /// Renders the Application Overview of one BizTalk Application.
        /// </summary>
        /// <param name="model">
        /// The extracted BizTalk group.
        /// </param>
        /// <param name="routes">
        /// The route index, or null to resolve it.
        /// </param>
        /// <param name="applicationName">
        /// The application to document.
        /// </param>
        /// <param name="options">
        /// The render options.
        /// </param>
        /// <param name="references">
        /// The resolver between applications, receive ports and Integration Articles.
        /// </param>
        /// <param name="systems">
        /// The launchable system → subscriber-application mappings feeding the System cross-link column
        /// and deep link in the Generation Information Building Block, or null for none.
        /// </param>
        public static BizTalkRenderedDocument Render(
            BizTalkEnvironmentModel model,
            Gallerel.Libraries.Core.BizTalk.Articles.Routing.BizTalkRouteIndex routes,
            string applicationName,
            BizTalkRenderOptions options,
            IBizTalkDocumentReferences references,
            IEnumerable<BizTalkApplicationSystemMapping> systems = null)
        {
            // Only model and applicationName are required; routes, options and references fall
            // back to defaults below, and systems may stay null and is passed on to GenerationInfo
            // unchanged.
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            // A whitespace-only name is rejected because Context falls back to the trimmed input
            // when no application matches, which would leave an empty name that owns nothing.
            if (string.IsNullOrWhiteSpace(applicationName))
            {
                throw new ArgumentException("An Application Overview needs an application name.", "applicationName");
            }

            if (routes == null)
            {
                // When no index is passed, one is resolved from the whole model for this call.
                routes = Gallerel.Libraries.Core.BizTalk.Articles.Routing.BizTalkRouteResolver.Resolve(model, false);
            }

            if (options == null)
            {
                options = BizTalkRenderOptions.Default;
            }

            if (references == null)
            {
                // A null resolver is replaced by the shared NoBizTalkDocumentReferences instance,
                // so Flows can call References without null checks.
                references = NoBizTalkDocumentReferences.Instance;
            }

            // The Context is built once and shared by every section renderer. Its Name takes the
            // group's own casing when an application matches, so the generation key and title use
            // that casing: an input of "orders" matching "Orders" gives "Orders – Application
            // Overview".
            Context context = new Context(model, routes, applicationName, options, references);
            BizTalkRenderedDocument rendered = new BizTalkRenderedDocument
            {
                Kind = "BizTalk Application Overview",
                GenerationKey = BizTalkGenerationKeys.Application(model.EnvironmentKey, context.Name),
                Title = context.Name + " – Application Overview"
            };
            // The argument is null when no application record matched the name, even if ports or
            // other artefacts still claim it.
            rendered.SensitiveScope.AddPrinted("Application", context.Application?.Name);

            // The order of these Add calls is the order of the sections on the page; Dependencies
            // and Flows return empty text for an absent application but are still added.
            rendered.Sections.Add(new BizTalkRenderedSection("biztalk-app-summary", Summary(context)));
            rendered.Sections.Add(new BizTalkRenderedSection("biztalk-app-dependencies", Dependencies(context)));
            rendered.Sections.Add(new BizTalkRenderedSection("biztalk-app-flows", Flows(context)));

            // Findings reports how many findings it produced through the out parameter, and that
            // number becomes FindingCount; it is zero exactly when the section text is "No
            // findings.".
            int findings;
            rendered.Sections.Add(new BizTalkRenderedSection("biztalk-app-findings", Findings(context, out findings)));
            rendered.FindingCount = findings;

            // The hash is computed before the generation-info section is added because that
            // section is built from the hash; adding it first would make the hash depend on its
            // own output.
            rendered.ModelHash = BizTalkRenderedDocument.ComputeModelHash(rendered.Sections);
            rendered.Sections.Add(new BizTalkRenderedSection(
                "biztalk-generation-info",
                BizTalkBuildingBlockRenderer.GenerationInfo(model, rendered.ModelHash, options, null, systems)));
            return rendered;
        }

        /// <summary>
        /// Renders the summary table.
        /// </summary>
        private static string Summary(Context context)
        {
            StringBuilder target = new StringBuilder();

            // When neither an application record nor any owned artefact exists, the summary is
            // this single sentence and no table is written.
            if (!context.Exists)
            {
                target.Append(string.Format(CultureInfo.InvariantCulture, "Application **{0}** is not present in this BizTalk group.", BizTalkMarkdown.Cell(context.Name))).Append('\n');
                return BizTalkMarkdown.Finish(target);
            }

            // Ordinal SortedSets remove duplicates and print names in a fixed order whatever the
            // model order is; names differing only in casing stay as separate entries.
            SortedSet<string> hosts = new SortedSet<string>(StringComparer.Ordinal);
            SortedSet<string> inboundAdapters = new SortedSet<string>(StringComparer.Ordinal);
            SortedSet<string> outboundAdapters = new SortedSet<string>(StringComparer.Ordinal);
            // Counts every receive location of every owned port, including locations with no host
            // or adapter.
            int locations = 0;

            foreach (BizTalkReceivePortModel receivePort in context.ReceivePorts)
            {
                foreach (BizTalkReceiveLocationModel location in receivePort.Locations)
                {
                    locations++;

                    // Only a null host is skipped here, while adapters also skip the empty string;
                    // Join later drops empty values, so an empty host never reaches the table.
                    if (location.HostName != null)
                    {
                        hosts.Add(location.HostName);
                    }

                    if (!string.IsNullOrEmpty(location.AdapterName))
                    {
                        inboundAdapters.Add(location.AdapterName);
                    }
                }
            }

            foreach (BizTalkSendPortModel sendPort in context.SendPorts)
            {
                // Send port hosts come only from the primary transport, while the outbound adapter
                // below is taken from BizTalkRouteResolver.OutboundAdapterName.
                if (sendPort.PrimaryTransport?.HostName != null)
                {
                    hosts.Add(sendPort.PrimaryTransport.HostName);
                }

                string adapter = Gallerel.Libraries.Core.BizTalk.Articles.Routing.BizTalkRouteResolver.OutboundAdapterName(sendPort);
                if (!string.IsNullOrEmpty(adapter))
                {
                    outboundAdapters.Add(adapter);
                }
            }

            // Orchestrations add hosts only; they contribute no adapters.
            foreach (BizTalkOrchestrationModel orchestration in context.Orchestrations.Where(o => o.HostName != null))
            {
                hosts.Add(orchestration.HostName);
            }

            // Other applications reference the ones they feed: the reverse direction of the
            // model's ReferencedApplicationNames.
            SortedSet<string> referencedBy = new SortedSet<string>(
                context.Model.Applications
                    .Where(application => !context.Owns(application.Name) && application.ReferencedApplicationNames.Any(context.Owns))
                    .Select(application => application.Name),
                StringComparer.Ordinal);
            // references and referencedBy are the two directions of the assembly-reference
            // relation. The first lists the names this application's record gives, and is empty
            // when there is no record. The second scans every other application for one naming
            // this one, matched case-insensitively through Owns.
            SortedSet<string> references = new SortedSet<string>(
                context.Application?.ReferencedApplicationNames ?? new List<string>(),
                StringComparer.Ordinal);

            // The list order is the row order of the properties table; counts go through
            // BizTalkMarkdown.Number and name lists through Join, which prints None for an empty
            // set.
            List<KeyValuePair<string, string>> properties = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Application", BizTalkMarkdown.Cell(context.Name)),
                new KeyValuePair<string, string>("Receive ports", BizTalkMarkdown.Number(context.ReceivePorts.Count)),
                new KeyValuePair<string, string>("Receive locations", BizTalkMarkdown.Number(locations)),
                new KeyValuePair<string, string>("Send ports", BizTalkMarkdown.Number(context.SendPorts.Count)),
                new KeyValuePair<string, string>("Send port groups", BizTalkMarkdown.Number(context.SendPortGroups.Count)),
                new KeyValuePair<string, string>("Orchestrations", BizTalkMarkdown.Number(context.Orchestrations.Count)),
                new KeyValuePair<string, string>("Custom pipelines", BizTalkMarkdown.Number(context.Pipelines.Count)),
                new KeyValuePair<string, string>("Maps", BizTalkMarkdown.Number(context.Maps.Count)),
                new KeyValuePair<string, string>("Hosts", Join(hosts)),
                new KeyValuePair<string, string>("Inbound adapters", Join(inboundAdapters)),
                new KeyValuePair<string, string>("Outbound adapters", Join(outboundAdapters)),
                new KeyValuePair<string, string>("Referenced applications", Join(references)),
                new KeyValuePair<string, string>("Referenced by", Join(referencedBy)),
                new KeyValuePair<string, string>("Environment", BizTalkMarkdown.Cell(context.Model.LogAgentName))
            };
            // A missing application record compares as not true, so the row is added only for a
            // found system application, and it goes at index 1, right after the Application row.
            if (context.Application?.IsSystem == true)
            {
                properties.Insert(1, new KeyValuePair<string, string>("System application", "Yes"));
            }

            BizTalkMarkdown.Properties(target, properties);

            // The description follows the table as a separate paragraph and is left out when it is
            // blank or when there is no application record.
            if (!string.IsNullOrWhiteSpace(context.Application?.Description))
            {
                target.Append('\n').Append(BizTalkMarkdown.Cell(context.Application.Description)).Append('\n');
            }

            return BizTalkMarkdown.Finish(target);
        }

        /// <summary>
        /// Renders the dependency diagram: the applications feeding into and fed by this one.
        /// </summary>
        private static string Dependencies(Context context)
        {
            // An absent application gets no diagram; Summary already states that it is missing.
            if (!context.Exists)
            {
                return string.Empty;
            }

            // incoming and outgoing count route-source pairs that cross the boundary for each
            // other application, so a route with two qualifying sources adds two to that
            // application's count.
            SortedDictionary<string, int> incoming = new SortedDictionary<string, int>(StringComparer.Ordinal);
            SortedDictionary<string, int> outgoing = new SortedDictionary<string, int>(StringComparer.Ordinal);

            // Loopback: a route subscribed here continues in a receive port of another application.
            SortedSet<string> loopback = new SortedSet<string>(StringComparer.Ordinal);

            foreach (Gallerel.Libraries.Core.BizTalk.Articles.Routing.BizTalkRouteModel route in context.TouchingRoutes)
            {
                // Computed once per route because the subscriber side is the same for all of its
                // sources; sources that do not exist are filtered out below.
                bool subscriberOwned = context.Owns(route.SubscriberApplicationName);

                foreach (Gallerel.Libraries.Core.BizTalk.Articles.Routing.BizTalkRouteSourceModel source in route.Sources.Where(s => s.Exists))
                {
                    bool sourceOwned = context.Owns(source.ApplicationName);

                    // A source owned here feeding a subscriber in another named application counts
                    // as outgoing, and a foreign source feeding an owned subscriber counts as
                    // incoming. Example: a route with subscriber B and existing sources in this
                    // application and in C gives outgoing[B] += 1. The C source adds nothing,
                    // since neither of its sides is owned here.
                    if (sourceOwned && !subscriberOwned && !string.IsNullOrEmpty(route.SubscriberApplicationName))
                    {
                        // GetValueOrDefault yields 0 the first time an application is seen, so its
                        // entry starts at 1.
                        outgoing[route.SubscriberApplicationName] = outgoing.GetValueOrDefault(route.SubscriberApplicationName) + 1;
                    }
                    else if (!sourceOwned && subscriberOwned && !string.IsNullOrEmpty(source.ApplicationName))
                    {
                        incoming[source.ApplicationName] = incoming.GetValueOrDefault(source.ApplicationName) + 1;
                    }
                }

                // The route continues through a transport into a receive port owned by another application.
                if (subscriberOwned && route.ContinuesInReceivePortName != null)
                {
                    // The port is looked up by name case-insensitively across the whole group.
                    // When several ports share the name, the first in model order is used, and a
                    // name that matches no port adds no loopback.
                    BizTalkReceivePortModel receivePort = context.Model.ReceivePorts.FirstOrDefault(
                        p => string.Equals(p.Name, route.ContinuesInReceivePortName, StringComparison.OrdinalIgnoreCase));
                    if (receivePort?.ApplicationName != null && !context.Owns(receivePort.ApplicationName))
                    {
                        loopback.Add(receivePort.ApplicationName);
                    }
                }
            }

            // Assembly references without a routing relationship are still a dependency.
            SortedSet<string> referencesOut = new SortedSet<string>(
                (context.Application?.ReferencedApplicationNames ?? new List<string>()).Where(n => !context.Owns(n)),
                StringComparer.Ordinal);
            // Same relation as referencedBy in Summary: other applications whose references name
            // this one.
            SortedSet<string> referencesIn = new SortedSet<string>(
                context.Model.Applications
                    .Where(application => !context.Owns(application.Name) && application.ReferencedApplicationNames.Any(context.Owns))
                    .Select(application => application.Name),
                StringComparer.Ordinal);

            // The sentence is returned only when all five collections are empty; a single entry in
            // any of them produces a diagram.
            if (incoming.Count == 0 && outgoing.Count == 0 && loopback.Count == 0 && referencesOut.Count == 0 && referencesIn.Count == 0)
            {
                return "No route crosses into or out of this application, and it references no other application.";
            }

            // LR is the Mermaid flowchart direction, left to right.
            MermaidBuilder builder = new MermaidBuilder("LR");
            // Every node id is "app:" plus the application name, so an application reached by
            // several kinds of edge, such as incoming routes and an assembly reference, is
            // requested under the same id each time.
            string self = builder.Node("app:" + context.Name, context.Name, MermaidShape.Box);

            foreach (KeyValuePair<string, int> entry in incoming)
            {
                // Incoming edges point into this application and carry the pair count, for example
                // "3 route(s)"; only the route-count edges pass the extra false argument.
                builder.Edge(
                    builder.Node("app:" + entry.Key, entry.Key, MermaidShape.Box),
                    self,
                    string.Format(CultureInfo.InvariantCulture, "{0} route(s)", entry.Value),
                    false);
            }

            // Outgoing route edges run from this application to each subscriber application, with
            // the same count label.
            foreach (KeyValuePair<string, int> entry in outgoing)
            {
                builder.Edge(
                    self,
                    builder.Node("app:" + entry.Key, entry.Key, MermaidShape.Box),
                    string.Format(CultureInfo.InvariantCulture, "{0} route(s)", entry.Value),
                    false);
            }

            // Loopback edges point from this application to the owner of the receive port where an
            // owned route continues.
            foreach (string name in loopback)
            {
                builder.Edge(self, builder.Node("app:" + name, name, MermaidShape.Box), "transport loopback");
            }

            // Outgoing reference edges point to applications this one references; incoming ones
            // below point from applications that reference it.
            foreach (string name in referencesOut)
            {
                builder.Edge(self, builder.Node("app:" + name, name, MermaidShape.Box), "assembly reference");
            }

            foreach (string name in referencesIn)
            {
                builder.Edge(builder.Node("app:" + name, name, MermaidShape.Box), self, "assembly reference");
            }

            return builder.Build();
        }

        /// <summary>
        /// Renders the Integration Articles whose routes touch the application, and its entry points.
        /// </summary>
        private static string Flows(Context context)
        {
            // Nothing is rendered for an absent application.
            if (!context.Exists)
            {
                return string.Empty;
            }

            StringBuilder target = new StringBuilder();
            target.Append("The Integration Articles whose routes touch this application, and its entry points.").Append("\n\n");

            // The entry-point table appears only when the application owns receive ports, but the
            // Integration Articles heading below is always written.
            if (context.ReceivePorts.Count > 0)
            {
                target.Append("**").Append("Entry points").Append("**\n\n");
                List<IReadOnlyList<string>> rows = new List<IReadOnlyList<string>>();
                foreach (BizTalkReceivePortModel receivePort in context.ReceivePorts)
                {
                    // Each row links the port to the entry-point article slug given by References,
                    // then shows its location count and the number of routes the index reports
                    // from that port.
                    rows.Add(new[]
                    {
                        BizTalkMarkdown.ArticleLink(receivePort.Name, context.References.EntryPointArticleSlug(receivePort.Name)),
                        BizTalkMarkdown.Number(receivePort.Locations.Count),
                        BizTalkMarkdown.Number(context.Routes.FromReceivePort(receivePort.Name).Count)
                    });
                }

                BizTalkMarkdown.Table(target, new[] { "Receive port", "Receive locations", "Subscribing routes" }, rows);
                target.Append('\n');
            }

            // Every article that documents one of the routes touching this application.
            SortedDictionary<string, (string Name, SortedSet<string> Directions, int Routes)> articles =
                new SortedDictionary<string, (string Name, SortedSet<string> Directions, int Routes)>(StringComparer.Ordinal);

            foreach (Gallerel.Libraries.Core.BizTalk.Articles.Routing.BizTalkRouteModel route in context.TouchingRoutes)
            {
                // Each pair is keyed by its Key, used as the article slug in the link, with Value
                // as the display name; keying the dictionary on the slug gives an article that
                // documents several touching routes a single row.
                foreach (KeyValuePair<string, string> article in context.References.IntegrationArticlesForRoute(route.Id))
                {
                    // The display name comes from the first pair seen for a slug; later pairs with
                    // the same slug do not change it.
                    if (!articles.TryGetValue(article.Key, out (string Name, SortedSet<string> Directions, int Routes) entry))
                    {
                        entry = (article.Value, new SortedSet<string>(StringComparer.Ordinal), 0);
                    }

                    // The Directions set is a reference shared by every copy of the tuple and is
                    // updated in place, but the tuple itself is a value, so the incremented count
                    // must be written back. Example: one internal route and one ending here give
                    // Directions {ends here, internal} and Routes 2.
                    entry.Directions.Add(context.Direction(route));
                    articles[article.Key] = (entry.Name, entry.Directions, entry.Routes + 1);
                }
            }

            target.Append("**").Append("Integration Articles").Append("**\n\n");
            if (articles.Count == 0)
            {
                target.Append("No Integration Article documents a route through this application yet.").Append('\n');
            }
            else
            {
                List<IReadOnlyList<string>> rows = new List<IReadOnlyList<string>>();
                // Rows are sorted by display name, with the slug breaking ties between articles of
                // the same name.
                foreach (KeyValuePair<string, (string Name, SortedSet<string> Directions, int Routes)> article in articles.OrderBy(a => a.Value.Name, StringComparer.Ordinal).ThenBy(a => a.Key, StringComparer.Ordinal))
                {
                    // Directions come out in ordinal order, for example "ends here, starts here".
                    rows.Add(new[] { BizTalkMarkdown.ArticleLink(article.Value.Name, article.Key), string.Join(", ", article.Value.Directions), BizTalkMarkdown.Number(article.Value.Routes) });
                }

                BizTalkMarkdown.Table(target, new[] { "Article", "Direction", "Routes" }, rows);
            }

            return BizTalkMarkdown.Finish(target);
        }

        /// <summary>
        /// Renders the findings.
        /// </summary>
        private static string Findings(Context context, out int count)
        {
            List<string> findings = new List<string>();

            // An absent application does not end this method early. The checks below still run,
            // but with nothing owned they add no further findings, so the count is 1.
            if (!context.Exists)
            {
                findings.Add(string.Format(CultureInfo.InvariantCulture, "Application **{0}** is not present in this BizTalk group.", BizTalkMarkdown.Cell(context.Name)));
            }

            // Pipelines and maps used by no port at all, anywhere in the group.
            HashSet<string> usedPipelines = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Usage is collected from every port in the group, not only this application's, so an
            // artefact used by another application's port is never reported as unused.
            HashSet<string> usedMaps = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (BizTalkReceivePortModel receivePort in context.Model.ReceivePorts)
            {
                foreach (BizTalkReceiveLocationModel location in receivePort.Locations)
                {
                    // Both pipeline slots of each location count, and names go through
                    // FindPipeline so that the recorded key has the same form as the key tested
                    // below.
                    UsedPipeline(context.Model, usedPipelines, location.ReceivePipelineName);
                    UsedPipeline(context.Model, usedPipelines, location.SendPipelineName);
                }

                foreach (BizTalkMapReferenceModel map in receivePort.InboundMaps.Concat(receivePort.OutboundMaps))
                {
                    // A map reference without a name records the empty string.
                    usedMaps.Add(map.MapFullName ?? string.Empty);
                }
            }

            foreach (BizTalkSendPortModel sendPort in context.Model.SendPorts)
            {
                // Send ports also add both of their pipeline slots and both map directions.
                UsedPipeline(context.Model, usedPipelines, sendPort.SendPipelineName);
                UsedPipeline(context.Model, usedPipelines, sendPort.ReceivePipelineName);

                foreach (BizTalkMapReferenceModel map in sendPort.OutboundMaps.Concat(sendPort.InboundMaps))
                {
                    usedMaps.Add(map.MapFullName ?? string.Empty);
                }
            }

            // Pipelines are matched on FullName, falling back to Name, the same key UsedPipeline
            // records; Context.Pipelines already leaves out system pipelines, so those are never
            // reported.
            foreach (BizTalkPipelineModel pipeline in context.Pipelines.Where(p => !usedPipelines.Contains(p.FullName ?? p.Name ?? string.Empty)))
            {
                // The shown name prefers Name over FullName, the reverse of the lookup key, and is
                // shortened by ShortPipelineName.
                findings.Add(string.Format(CultureInfo.InvariantCulture, "Pipeline **{0}** is deployed but used by no port.", BizTalkMarkdown.Cell(BizTalkBuildingBlockRenderer.ShortPipelineName(pipeline.Name ?? pipeline.FullName))));
            }

            // A map with a null FullName is tested as the empty string, so it counts as used when
            // any port carries a map reference without a name.
            foreach (BizTalkMapModel map in context.Maps.Where(m => !usedMaps.Contains(m.FullName ?? string.Empty)))
            {
                findings.Add(string.Format(CultureInfo.InvariantCulture, "Map **{0}** is deployed but applied on no port.", BizTalkMarkdown.Cell(map.FullName)));
            }

            // A send port with neither a filter, a send port group nor a binding: nothing can ever feed it.
            HashSet<string> boundSendPorts = new HashSet<string>(
                context.Model.Orchestrations.SelectMany(o => o.Ports).Select(p => p.BoundSendPortName).Where(n => n != null),
                StringComparer.OrdinalIgnoreCase);
            // A send port is reported only when all three hold: an empty filter, membership in no
            // send port group, and no orchestration port anywhere in the group bound to its name,
            // compared case-insensitively.
            foreach (BizTalkSendPortModel sendPort in context.SendPorts.Where(p => p.Filter.IsEmpty && p.SendPortGroupNames.Count == 0 && !boundSendPorts.Contains(p.Name)))
            {
                findings.Add(string.Format(CultureInfo.InvariantCulture, "Send port **{0}** has no filter and no orchestration port bound to it: nothing routes to it.", BizTalkMarkdown.Cell(sendPort.Name)));
            }

            // The count is set before the early return so the caller's FindingCount is correct in
            // both branches.
            count = findings.Count;
            if (findings.Count == 0)
            {
                return "No findings.";
            }

            StringBuilder target = new StringBuilder();
            foreach (string finding in findings)
            {
                // Each finding becomes one Markdown bullet line.
                target.Append("- ").Append(finding).Append('\n');
            }

            return BizTalkMarkdown.Finish(target);
        }

        /// <summary>
        /// Records the pipeline a name resolves to.
        /// </summary>
        private static void UsedPipeline(BizTalkEnvironmentModel model, HashSet<string> used, string name)
        {
            // A name that resolves to no pipeline records nothing; a resolved one is keyed by
            // FullName, then Name, matching the test in Findings.
            BizTalkPipelineModel pipeline = BizTalkBuildingBlockRenderer.FindPipeline(model, name);
            if (pipeline != null)
            {
                used.Add(pipeline.FullName ?? pipeline.Name ?? string.Empty);
            }
        }

        /// <summary>
        /// Joins values for a table cell.
        /// </summary>
        private static string Join(IEnumerable<string> values)
        {
            // Null and empty values are dropped before formatting, and an empty result prints None
            // instead of a blank cell.
            List<string> list = values.Where(v => !string.IsNullOrEmpty(v)).Select(BizTalkMarkdown.Cell).ToList();
            return list.Count == 0 ? "None" : string.Join(", ", list);
        }

        /// <summary>
        /// Holds what the Application Overview depends on.
        /// </summary>
        private sealed class Context
        {
            /// <summary>
            /// Resolves the application and filters the model once, so every section sees the same
            /// lists in the same order.
            /// </summary>
            public Context(
                BizTalkEnvironmentModel model,
                Gallerel.Libraries.Core.BizTalk.Articles.Routing.BizTalkRouteIndex routes,
                string applicationName,
                BizTalkRenderOptions options,
                IBizTalkDocumentReferences references)
            {
                this.Model = model;
                this.Routes = routes;
                this.Options = options;
                this.References = references;
                // The lookup ignores case and takes the first match; with no match Application
                // stays null and Name falls back to the trimmed input, which is never null.
                this.Application = model.Applications.FirstOrDefault(a => string.Equals(a.Name, applicationName, StringComparison.OrdinalIgnoreCase));
                this.Name = this.Application?.Name ?? applicationName.Trim();

                // Each list holds only owned artefacts, sorted ordinally by name, which fixes the
                // row and count order of every section.
                this.ReceivePorts = model.ReceivePorts.Where(p => this.Owns(p.ApplicationName)).OrderBy(p => p.Name, StringComparer.Ordinal).ToList();
                this.SendPorts = model.SendPorts.Where(p => this.Owns(p.ApplicationName)).OrderBy(p => p.Name, StringComparer.Ordinal).ToList();
                this.SendPortGroups = model.SendPortGroups.Where(g => this.Owns(g.ApplicationName)).OrderBy(g => g.Name, StringComparer.Ordinal).ToList();
                this.Orchestrations = model.Orchestrations.Where(o => this.Owns(o.ApplicationName)).OrderBy(o => o.FullName, StringComparer.Ordinal).ToList();
                // Excluding system pipelines here keeps them out of both the summary count and the
                // unused-pipeline findings.
                this.Pipelines = model.Pipelines.Where(p => this.Owns(p.ApplicationName) && !p.IsSystem).OrderBy(p => p.FullName ?? p.Name, StringComparer.Ordinal).ToList();
                this.Maps = model.Maps.Where(m => this.Owns(m.ApplicationName)).OrderBy(m => m.FullName, StringComparer.Ordinal).ToList();
                // Routes are fetched with the resolved Name and sorted by id so that iteration
                // order is stable.
                this.TouchingRoutes = routes.TouchingApplication(this.Name).OrderBy(r => r.Id, StringComparer.Ordinal).ToList();
                // An application counts as present if its record matched or any owned port,
                // orchestration, pipeline or map exists, so artefacts that claim an unlisted
                // application still get a full page; send port groups are not part of this test.
                this.Exists = this.Application != null
                    || this.ReceivePorts.Count > 0 || this.SendPorts.Count > 0 || this.Orchestrations.Count > 0
                    || this.Pipelines.Count > 0 || this.Maps.Count > 0;
            }

            /// <summary>
            /// Gets the environment model.
            /// </summary>
            public BizTalkEnvironmentModel Model
            {
                get;
            }

            /// <summary>
            /// Gets the route index.
            /// </summary>
            public Gallerel.Libraries.Core.BizTalk.Articles.Routing.BizTalkRouteIndex Routes
            {
                get;
            }

            /// <summary>
            /// Gets the render options.
            /// </summary>
            public BizTalkRenderOptions Options
            {
                get;
            }

            /// <summary>
            /// Gets the document resolver.
            /// </summary>
            public IBizTalkDocumentReferences References
            {
                get;
            }

            /// <summary>
            /// Gets the BizTalk Application, or null.
            /// </summary>
            public BizTalkApplicationModel Application
            {
                get;
            }

            /// <summary>
            /// Gets the application name.
            /// </summary>
            public string Name
            {
                get;
            }

            /// <summary>
            /// Gets a value indicating whether the application is present at all.
            /// </summary>
            public bool Exists
            {
                get;
            }

            /// <summary>
            /// Owned receive ports ordered by name; Summary counts them and Flows lists them as
            /// entry points.
            /// </summary>
            public List<BizTalkReceivePortModel> ReceivePorts
            {
                get;
            }

            public List<BizTalkSendPortModel> SendPorts
            {
                get;
            }

            public List<BizTalkSendPortGroupModel> SendPortGroups
            {
                get;
            }

            public List<BizTalkOrchestrationModel> Orchestrations
            {
                get;
            }

            public List<BizTalkPipelineModel> Pipelines
            {
                get;
            }

            public List<BizTalkMapModel> Maps
            {
                get;
            }

            /// <summary>
            /// Routes the index reports as touching this application, ordered by id; Dependencies
            /// and Flows both iterate them.
            /// </summary>
            public List<Gallerel.Libraries.Core.BizTalk.Articles.Routing.BizTalkRouteModel> TouchingRoutes
            {
                get;
            }

            /// <summary>
            /// Determines whether the application owns something.
            /// </summary>
            public bool Owns(string applicationName)
            {
                // Comparison is ordinal and ignores case; since Name is never null, a null
                // argument never matches.
                return string.Equals(applicationName, this.Name, StringComparison.OrdinalIgnoreCase);
            }

            /// <summary>
            /// Describes how the route relates to this application.
            /// </summary>
            public string Direction(Gallerel.Libraries.Core.BizTalk.Articles.Routing.BizTalkRouteModel route)
            {
                bool subscriberOwned = this.Owns(route.SubscriberApplicationName);
                // As in Dependencies, a source counts as owned only if it exists.
                bool sourceOwned = route.Sources.Any(s => s.Exists && this.Owns(s.ApplicationName));

                // Both sides owned gives "internal", only the subscriber gives "ends here", and
                // every other case gives "starts here", including a route with neither side owned.
                return sourceOwned && subscriberOwned ? "internal" : subscriberOwned ? "ends here" : "starts here";
            }
        }
    }
}
