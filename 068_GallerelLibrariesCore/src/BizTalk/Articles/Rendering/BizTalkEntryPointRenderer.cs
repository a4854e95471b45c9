/*
 * Builds the entry-point page for one receive port: a summary section, a table of every route
 * subscribing to the port, and a generation-info section. Render fills in defaults for the route
 * index, options and references, finds the port by case-insensitive name, and collects the port's
 * routes sorted by id. Summary and Routes both use the same reference lookup to turn names into
 * links. FilterCell and Branch strip the receive-port term that every row shares, and TargetCell
 * picks the target text by subscriber kind.
 */
namespace Gallerel.Libraries.Core.BizTalk.Articles.Rendering;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Gallerel.Libraries.Core.BizTalk.Articles.Routing;

/// <summary>
/// Renders the BizTalk Entry Point Article: one per receive port, naming everything that subscribes
/// to messages it receives. One row is rendered per route.
/// </summary>
public static class BizTalkEntryPointRenderer
{
    /// <summary>
    /// Renders the Entry Point Article for one receive port of <paramref name="model"/>. A port that
    /// is not in the model still gets an Article, counted as one finding.
    /// </summary>
    /// <param name="routes">Pass null to resolve the model's routes once; batch callers supply a
    /// prepared index so the bindings are not rewalked per document.</param>
    /// <param name="references">
    /// How this Article cites Building Block Articles and Integration Articles. Pass null and every
    /// name stays plain text.
    /// </param>
    public static BizTalkRenderedDocument Render(BizTalkEnvironmentModel model, BizTalkRouteIndex routes, string receivePortName, BizTalkRenderOptions options, IBizTalkDocumentReferences references)
    {
        if (model == null)
        {
            throw new ArgumentNullException("model");
        }
        if (string.IsNullOrWhiteSpace(receivePortName))
        {
            throw new ArgumentException("An Entry Point Article needs a receive port name.", "receivePortName");
        }
        if (routes == null)
        {
            // Resolving here walks the whole model on every call, so batch callers should pass one
            // shared index.
            routes = BizTalkRouteResolver.Resolve(model, false);
        }
        if (options == null)
        {
            options = BizTalkRenderOptions.Default;
        }
        if (references == null)
        {
            references = NoBizTalkDocumentReferences.Instance;
        }
        BizTalkReceivePortModel port = model.ReceivePorts.FirstOrDefault(p => string.Equals(p.Name, receivePortName, StringComparison.OrdinalIgnoreCase));
        // The model's spelling wins when the port exists, so "orders_in" matched to "Orders_In"
        // gives the title "Orders_In – Entry Point"; otherwise the caller's text is used.
        string name = port?.Name ?? receivePortName;
        BizTalkRenderedDocument document = new BizTalkRenderedDocument() { Kind = "BizTalk Entry Point", GenerationKey = BizTalkGenerationKeys.EntryPoint(model.EnvironmentKey, name), Title = name + " – Entry Point" };
        // Sorting by id with ordinal comparison keeps the row order stable from run to run.
        List<BizTalkRouteModel> subscribing = routes.FromReceivePort(name).OrderBy(r => r.Id, StringComparer.Ordinal).ToList();
        document.Sections.Add(new BizTalkRenderedSection("biztalk-entry-summary", Summary(model, routes, port, name, subscribing, options, references, document.SensitiveScope)));
        document.Sections.Add(new BizTalkRenderedSection("biztalk-entry-routes", Routes(model, subscribing, references)));
        // An unknown port counts as exactly one finding and a known port as none, whatever the
        // routes show.
        document.FindingCount = port == null ? 1 : 0;
        // The hash is taken before the generation-info section is added, so it covers only the
        // summary and routes and never its own output.
        document.ModelHash = BizTalkRenderedDocument.ComputeModelHash(document.Sections);
        document.Sections.Add(new BizTalkRenderedSection("biztalk-generation-info", BizTalkBuildingBlockRenderer.GenerationInfo(model, document.ModelHash, options, null, null)));
        return document;
    }

    // ------------------------------------------------------------------
    // Summary
    // ------------------------------------------------------------------

    private static string Summary(BizTalkEnvironmentModel model, BizTalkRouteIndex routes, BizTalkReceivePortModel port, string name, IReadOnlyList<BizTalkRouteModel> subscribing, BizTalkRenderOptions options, IBizTalkDocumentReferences references, BizTalkSensitiveScope scope)
    {
        StringBuilder sb = new StringBuilder();
        // For a missing port, the summary is this one sentence, with no property table or facts.
        if (port == null)
        {
            sb.Append(string.Format(CultureInfo.InvariantCulture, "{0} **{1}** is not present in this BizTalk group.", "Receive port", BizTalkMarkdown.Cell(name))).Append('\n');
            return BizTalkMarkdown.Finish(sb);
        }
        // The sorted set drops empty names and duplicates, so locations using FILE, HTTP and FILE
        // list as "FILE, HTTP", and no names at all gives "None".
        SortedSet<string> adapters = new SortedSet<string>(port.Locations.Select(l => l.AdapterName).Where(a => !string.IsNullOrEmpty(a)), StringComparer.Ordinal);
        // Target applications come from the subscribing routes, not the port, and are deduplicated
        // and sorted the same way.
        SortedSet<string> targets = new SortedSet<string>(subscribing.Select(r => r.SubscriberApplicationName).Where(a => !string.IsNullOrEmpty(a)), StringComparer.Ordinal);
        BizTalkMarkdown.Properties(sb, new[] { new KeyValuePair<string, string>("Receive port", BizTalkMarkdown.Cell(port.Name)), new KeyValuePair<string, string>("Application", BizTalkMarkdown.Cell(port.ApplicationName)), new KeyValuePair<string, string>("Receive locations", BizTalkMarkdown.Number(port.Locations.Count)), new KeyValuePair<string, string>("Inbound adapters", adapters.Count == 0 ? "None" : string.Join(", ", adapters.Select(BizTalkMarkdown.Cell))), new KeyValuePair<string, string>("Subscribing routes", BizTalkMarkdown.Number(subscribing.Count)), new KeyValuePair<string, string>("Target applications", targets.Count == 0 ? "None" : string.Join(", ", targets.Select(BizTalkMarkdown.Cell))), new KeyValuePair<string, string>("Environment", BizTalkMarkdown.Cell(model.LogAgentName)) });
        sb.Append('\n');
        sb.Append(BizTalkBuildingBlockRenderer.IncludeOrFacts(model, routes, BizTalkBuildingBlockKind.ReceivePort, port.Name, options, references, scope)).Append('\n');
        return BizTalkMarkdown.Finish(sb);
    }

    // ------------------------------------------------------------------
    // Routes
    // ------------------------------------------------------------------

    private static string Routes(BizTalkEnvironmentModel model, IReadOnlyList<BizTalkRouteModel> subscribing, IBizTalkDocumentReferences references)
    {
        // This text also stands in for the table when the port is missing, because no routes were
        // found for it.
        if (subscribing.Count == 0)
        {
            return "Nothing subscribes to this receive port: no send port or send port group filters on it, and no orchestration port is bound to it.";
        }
        StringBuilder sb = new StringBuilder();
        sb.Append("Every route that subscribes to this receive port: the subscriber, the filter branch or activating port, the target, its status, and the Integration Article that documents it.").Append("\n\n");
        List<IReadOnlyList<string>> rows = new List<IReadOnlyList<string>>(subscribing.Count);
        foreach (BizTalkRouteModel route in subscribing)
        {
            // Each pair's Value (the title) becomes the link text and its Key (the slug) the link
            // target, in registration order.
            IReadOnlyList<KeyValuePair<string, string>> implementors = references.IntegrationArticlesForRoute(route.Id);
            string documentedIn = implementors.Count == 0 ? "not documented yet" : string.Join(", ", implementors.Select(a => BizTalkMarkdown.ArticleLink(a.Value, a.Key)));
            rows.Add(new[] { BizTalkMarkdown.Cell(route.SubscriberName), KindLabel(route.SubscriberKind) + (string.IsNullOrEmpty(route.SubscriberApplicationName) ? string.Empty : ", " + BizTalkMarkdown.Cell(route.SubscriberApplicationName)), FilterCell(route), TargetCell(model, route), documentedIn });
        }
        BizTalkMarkdown.Table(sb, new[] { "Subscriber", "Kind", "Filter", "Target", "Documented in" }, rows);

        // A downstream port fed by several routes is listed once, and the list is sorted
        // ordinally.
        List<string> continuations = subscribing.Where(r => r.ContinuesInReceivePortName != null).Select(r => r.ContinuesInReceivePortName).Distinct(StringComparer.Ordinal).OrderBy(n => n, StringComparer.Ordinal).ToList();
        if (continuations.Count > 0)
        {
            sb.Append('\n').Append("**").Append("Continues in").Append("**\n\n");
            foreach (string downstreamPort in continuations)
            {
                sb.Append("- ").Append(BizTalkMarkdown.ArticleLink(downstreamPort, references.EntryPointArticleSlug(downstreamPort))).Append('\n');
            }
        }
        return BizTalkMarkdown.Finish(sb);
    }

    /// <summary>
    /// The route's own filter, without the inbound ReceivePortName term that every row in this list
    /// shares. An orchestration route shows its logical port and activation filter branches.
    /// </summary>
    private static string FilterCell(BizTalkRouteModel route)
    {
        // An orchestration has no send filter, so its cell shows the logical port plus its
        // activation branches.
        if (route.SubscriberKind == BizTalkRouteSubscriberKind.Orchestration)
        {
            string port = string.Format(CultureInfo.InvariantCulture, "logical port {0}", BizTalkMarkdown.Cell(route.PortName));
            // Branches that held only the receive-port term drop out and repeats collapse; two
            // remaining branches A and B render as "(A) OR (B)", while a single branch has no
            // parentheses.
            List<string> branches = route.ActivationFilter.Groups.Select(g => Branch(g.Text)).Where(b => b != null).Distinct(StringComparer.Ordinal).ToList();
            return branches.Count == 0 ? port : port + ": " + BizTalkMarkdown.Cell(branches.Count == 1 ? branches[0] : string.Join(" OR ", branches.Select(b => "(" + b + ")")));
        }
        string branch = Branch(route.FilterText);
        // A filter that was only the receive-port term shows a dash.
        return branch != null ? BizTalkMarkdown.Cell(branch) : "—";
    }

    /// <summary>The branch with the shared inbound ReceivePortName term and the BTS. prefix removed;
    /// null when the branch is that term alone.</summary>
    private static string Branch(string branchText)
    {
        List<string> kept = new List<string>();
        // The split is on " AND " with that exact case, so "BTS.ReceivePortName == In AND
        // BTS.MessageType == M AND Custom.P == 1" keeps "MessageType == M AND Custom.P == 1".
        foreach (string term in (branchText ?? string.Empty).Split(new[] { " AND " }, StringSplitOptions.RemoveEmptyEntries))
        {
            // The trailing space in the prefix means a property such as BTS.ReceivePortNameX is
            // kept, not treated as the shared term.
            if (!term.StartsWith("BTS.ReceivePortName ", StringComparison.OrdinalIgnoreCase))
            {
                // Four characters is the length of "BTS.", so only that namespace prefix is
                // removed; other namespaces stay whole.
                kept.Add(term.StartsWith("BTS.", StringComparison.OrdinalIgnoreCase) ? term.Substring(4) : term);
            }
        }
        return kept.Count == 0 ? null : string.Join(" AND ", kept);
    }

    /// <summary>
    /// The checks run in a fixed order: orchestration, then dynamic, then group, then static. A
    /// dynamic route therefore shows "dynamic" even when its subscriber is a group.
    /// </summary>
    private static string TargetCell(BizTalkEnvironmentModel model, BizTalkRouteModel route)
    {
        if (route.SubscriberKind == BizTalkRouteSubscriberKind.Orchestration)
        {
            return "—";
        }
        if (route.IsDynamicSendPort)
        {
            return "dynamic";
        }
        if (route.SubscriberKind == BizTalkRouteSubscriberKind.SendPortGroup)
        {
            // The group is found by case-insensitive name, and its member send ports are listed in
            // stored order; an unknown or empty group shows a dash.
            BizTalkSendPortGroupModel group = model.SendPortGroups.FirstOrDefault(g => string.Equals(g.Name, route.SubscriberName, StringComparison.OrdinalIgnoreCase));
            return group != null && group.SendPortNames.Count > 0 ? BizTalkMarkdown.Cell(string.Join(", ", group.SendPortNames)) : "—";
        }
        // With no address, only the adapter name is shown; with both, the result is "adapter:
        // address"; with only an address, the adapter prefix is left out.
        return string.IsNullOrEmpty(route.TargetAddress) ? BizTalkMarkdown.Cell(route.TargetAdapterName) : (string.IsNullOrEmpty(route.TargetAdapterName) ? string.Empty : BizTalkMarkdown.Cell(route.TargetAdapterName) + ": ") + BizTalkMarkdown.Code(route.TargetAddress);
    }

    private static string KindLabel(BizTalkRouteSubscriberKind kind)
    {
        // Labels are lowercase, and any kind other than the two send-port kinds is labelled
        // "orchestration".
        return kind == BizTalkRouteSubscriberKind.SendPort ? "Send port".ToLowerInvariant() : kind == BizTalkRouteSubscriberKind.SendPortGroup ? "send port group" : "Orchestration".ToLowerInvariant();
    }
}
