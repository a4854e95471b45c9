/*
 * Defines the fixed catalog of sections that the BizTalk generator writes, and each entry pairs a
 * key with a title, description, profile kind, markdown example and generator name. Callers read
 * the whole list through All, or look up one entry by key with Find, which ignores surrounding
 * whitespace and letter case and returns null for blank or unknown keys. IsKnown is just a null
 * check on Find. The kind constants group the entries and are reused by the generator profile
 * contracts, so a key's catalog entry and the contract that lists that key should name the same
 * kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Core;

/// <summary> Section keys emitted by Gallerel generators, with their titles, descriptions and examples. </summary>
public static class GeneratedSectionCatalog
{
    /// <summary> The generator that refreshes articles seeded from this profile. </summary>
    public const string BizTalkGenerator = "BizTalk";

    /// <summary>
    /// Profile kind labels. GeneratorProfileContracts.FindByProfileKind compares them with stored
    /// profile kinds after trimming and ignoring case, so editing one of these strings changes
    /// which stored profiles match a contract. Integration has the most sections, ten of them.
    /// </summary>
    public const string IntegrationKind = "BizTalk Integration";
    /// <summary>
    /// Kind for a single receive port's entry point, whose sections are its summary and the routes
    /// that subscribe to it.
    /// </summary>
    public const string EntryPointKind = "BizTalk Entry Point";
    /// <summary>
    /// Kind for a whole BizTalk application, covering its summary, dependencies, flows and
    /// findings.
    /// </summary>
    public const string ApplicationKind = "BizTalk Application Overview";
    /// <summary>
    /// Kind for one artifact such as a port, orchestration, pipeline or map.
    /// </summary>
    public const string BuildingBlockKind = "BizTalk Building Block";
    /// <summary>
    /// Not a profile kind of its own: it marks the generation info section, which every contract
    /// lists as required and which Infer leaves out when it scores matches.
    /// </summary>
    public const string SharedKind = "Every BizTalk document";

    /// <summary>
    /// Holds nineteen entries, grouped by kind in the order shown. Find scans this list from the
    /// start and returns the first entry whose key matches ignoring case, so a later entry with a
    /// key that differs only in case would never be returned. The keys must stay in step with
    /// GeneratorProfileContracts, because Evaluate takes each checklist item's title from here and
    /// falls back to the raw key when Find returns null. For example, Find(" BIZTALK-FLOW-SUMMARY
    /// ") trims to the letters of biztalk-flow-summary and returns the Summary entry, while
    /// Find("") returns null without scanning.
    /// </summary>
    private static readonly IReadOnlyList<GeneratedSectionDefinition> Definitions = new List<GeneratedSectionDefinition>
    {
        // BizTalk Integration
        new("biztalk-flow-summary", "Summary", "Fact table: Integration Key, source and target applications, adapters, status, counts, environment and when it was last generated.", IntegrationKind, "| Integration Key | Source | Target | Status |\n|---|---|---|---|\n| i0451c | CBT.Common | CBT.Logistics | Started |", BizTalkGenerator),
        new("biztalk-flow-diagram", "Flow Diagram", "Mermaid flowchart of the full chain: receive locations, receive port, filters, orchestrations, send ports and targets.", IntegrationKind, "```mermaid\nflowchart LR\n  RL[CBT_Inbox.BonD_MSMQ] --> RP[Fabrikam_BonD] --> SP[i0451c_CBT_BonD.Dispatch_To_GRB]\n```", BizTalkGenerator),
        new("biztalk-flow-sequence", "Processing Sequence", "Mermaid sequence diagram of the processing steps, from the receive location to the final transport.", IntegrationKind, "```mermaid\nsequenceDiagram\n  Source->>Receive port: message\n  Receive port->>Send port: routed by filter\n```", BizTalkGenerator),
        new("biztalk-flow-receive", "Receive", "Receive ports, their receive locations (adapter, address, enabled), the receive pipeline stages and components, and inbound maps.", IntegrationKind, "### Fabrikam_BonD\n\n| Receive location | Adapter | Address | Enabled |\n|---|---|---|---|\n| CBT_Inbox.System.BonD_MSMQ | MSMQ | .\\private$\\bond_in | Yes |", BizTalkGenerator),
        new("biztalk-flow-routing", "Routing", "The subscription filters in human-readable form, with OR groups and AND statements.", IntegrationKind, "- **ReceivePortName** == Fabrikam_BonD **and** **MessageType** == …Dispatch/1.0#Message **and** **FromWarehouseCode** == SEGRB", BizTalkGenerator),
        new("biztalk-flow-processing", "Processing", "Orchestrations: ports, bindings, called and started orchestrations, host. Maps with their source and target schemas.", IntegrationKind, "| Orchestration | Host | Status | Started by |\n|---|---|---|---|\n| Fabrikam.CBT.BonD.Dispatch | BizTalkServerApplication | Started | Fabrikam_BonD |", BizTalkGenerator),
        new("biztalk-flow-send", "Send", "Send ports: adapter, address, send pipeline stages and components, retry, backup transport, host and status.", IntegrationKind, "| Send port | Adapter | Address | Status |\n|---|---|---|---|\n| i0451c_CBT_BonD.Dispatch_To_GRB | FILE | \\\\grb\\dispatch\\%MessageID%.xml | Started |", BizTalkGenerator),
        new("biztalk-flow-operations", "Operations", "Operational facts: hosts, tracking, retry, routing for failed messages, the linked Gallerel Resources and Log Views.", IntegrationKind, "| Host | Tracking | Failed message routing |\n|---|---|---|\n| BizTalkServerApplication | Message bodies before and after | Enabled |", BizTalkGenerator),
        new("biztalk-flow-neighbours", "Neighbours", "Other subscribers of the same receive ports, upstream and downstream flows with links to their Articles, and referenced applications.", IntegrationKind, "- Also subscribes to **Fabrikam_BonD**: i0452_CBT_BonD.Confirm_To_GRB ([Article]({nda}/i0452-cbt-bond-confirm))", BizTalkGenerator),
        new("biztalk-flow-findings", "Findings", "Data-quality findings: disabled locations, stopped ports, unresolved filters, stale receive port names and dynamic addresses.", IntegrationKind, "- :fa-triangle-exclamation: Receive location **CBT_Inbox.System.BonD_FTP** is disabled.", BizTalkGenerator),

        // BizTalk Entry Point
        new("biztalk-entry-summary", "Entry Point Summary", "Fact table of the receive port: application, receive locations, adapters, status and when it was last generated.", EntryPointKind, "| Receive port | Application | Locations | Status |\n|---|---|---|---|\n| Fabrikam_BonD | CBT.Common.Processing.R1 | 3 (1 disabled) | Enabled |", BizTalkGenerator),
        new("biztalk-entry-routes", "Routes From Here", "Every route that subscribes to the receive port: subscriber, filter group and target, each linked to the Integration Article that documents it.", EntryPointKind, "| Subscriber | Filter | Target | Documented in |\n|---|---|---|---|\n| i0451c_CBT_BonD.Dispatch_To_GRB | FromWarehouseCode == SEGRB | FILE \\\\grb\\dispatch | [i0451c]({nda}/i0451c) |", BizTalkGenerator),

        // BizTalk Application Overview
        new("biztalk-app-summary", "Application Summary", "Artifact counts, hosts, adapters in use and a status overview of the BizTalk application.", ApplicationKind, "| Receive ports | Send ports | Orchestrations | Hosts |\n|---|---|---|---|\n| 12 | 58 | 4 | BizTalkServerApplication |", BizTalkGenerator),
        new("biztalk-app-dependencies", "Dependencies", "Mermaid graph: inbound applications, this application and outbound applications, by subscription, orchestration binding and loopback, plus assembly references.", ApplicationKind, "```mermaid\nflowchart LR\n  CBT.Common --> CBT.Logistics --> GRB.Common\n```", BizTalkGenerator),
        new("biztalk-app-flows", "Flows", "Every Flow that touches the application, linked to its Article, with its direction: starts here, ends here or passes through.", ApplicationKind, "| Flow | Direction | Article |\n|---|---|---|\n| i0451c | ends here | [i0451c]({nda}/i0451c) |", BizTalkGenerator),
        new("biztalk-app-findings", "Application Findings", "Unused pipelines and maps, orphan send ports, unenlisted orchestrations and disabled receive locations.", ApplicationKind, "- 3 pipelines are deployed but used by no port.", BizTalkGenerator),

        // BizTalk Building Block
        new("biztalk-block-facts", "Facts", "The artifact's fact table: pipeline stages, filters, transport and status, for a receive port, send port, orchestration, pipeline or map.", BuildingBlockKind, "| Property | Value |\n|---|---|\n| Adapter | MSMQ |\n| Address | .\\private$\\bond_in |\n| Pipeline | BonD_XmlMSMQReceive |", BizTalkGenerator),
        new("biztalk-block-orchestration-design", "Orchestration Design", "The orchestration's shapes as a Mermaid diagram rendered from its ODX, with a link to the stored designer image. Empty when the BizTalk Monitoring Agent cannot provide it.", BuildingBlockKind, "```mermaid\nflowchart TD\n  Receive --> Decide{Warehouse?} --> Send\n```", BizTalkGenerator),

        // Shared by every BizTalk profile
        new("biztalk-generation-info", "Generation Info", "Generator version, environment, Model Hash, when it was generated, and the change log since the previous generation.", SharedKind, "| Generated | Generator | Environment | Model hash |\n|---|---|---|---|\n| 2026-10-22 14:03 | BizTalk 1.0 | Fabrikam 2016 | 7f3a… |\n\n**Changes since last run**\n- Receive location CBT_Inbox.System.BonD_MSMQ disabled.", BizTalkGenerator)
    };

    /// <summary> Every generated section of every Gallerel-owned profile. </summary>
    public static IReadOnlyList<GeneratedSectionDefinition> All => Definitions;

    /// <summary> The definition for a key, or null when the key is unknown. </summary>
    public static GeneratedSectionDefinition Find(string key) =>
        string.IsNullOrWhiteSpace(key)
            ? null
            : Definitions.FirstOrDefault(definition => string.Equals(definition.Key, key.Trim(), StringComparison.OrdinalIgnoreCase));

    /// <summary> True when the key names a section one of the generators owns. </summary>
    public static bool IsKnown(string key) => Find(key) is not null;
}
