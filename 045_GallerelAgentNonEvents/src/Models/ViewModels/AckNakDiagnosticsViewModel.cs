using Gallerel.Agent.NonEvents.Helpers.Mermaid;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;

namespace Gallerel.Agent.NonEvents.Models.ViewModels;

/// <summary>
/// View-model for the ACK/NAK diagnostics admin page (v7.5.14+). Mirrors
/// <see cref="TempWindowResultViewModel"/> by reusing the shared result model
/// <see cref="EventGroupListResult"/> from the Temp Window pipeline. Each surfaced group's
/// events are rendered via the shared <c>logview/result-events.mustache</c> partial with
/// <c>Event.VerdictBadge</c> and <c>Event.StepLabel</c> populated (driven by the ADR-049 T5
/// diagnostics flag on <see cref="ViewModelGenerator.ViewResult.EventGroupListResult(EventGroupListResult, bool, bool)"/>).
/// This page adds an explicit <c>Verdict</c> column to each group's event table — the column
/// is the page's unique value-add over Temp Window. <see cref="SearchTimeSpan"/> drives the
/// window dropdown re-populated with the operator's choice. See
/// <c>Documentation/Architecture/ackNakCorrelationImplementationPlan.md</c> the diagnostics
/// page section for the full rationale.
/// </summary>
public class AckNakDiagnosticsViewModel
{
	/// <summary>
	/// The page title — typically the configuration's <c>Name</c> (matches Temp Window's
	/// header idiom).
	/// </summary>
	public string Title { get; set; } = string.Empty;

	/// <summary>
	/// The configuration's <c>Name</c>. Surfaced for the breadcrumb / context card.
	/// </summary>
	public string ConfigurationName { get; set; } = string.Empty;

	/// <summary>
	/// The persisted LogView Id used for breadcrumb navigation. Populated from the
	/// configuration's Settings block.
	/// </summary>
	public string LogViewName { get; set; } = string.Empty;

	/// <summary>
	/// Free-text description from the configuration. Maps to the v7.5.16 discoverability
	/// design: the diagnostics page surfaces the description as a banner so operators see
	/// the chain semantics without leaving the page.
	/// </summary>
	public string Description { get; set; } = string.Empty;

	/// <summary>
	/// Localised notice shown on the diagnostics page marking the feature as experimental.
	/// </summary>
	public string ExperimentalNotice { get; set; } = string.Empty;

	/// <summary>
	/// Composite search-window state. Drives the window dropdown's pre-selection so the
	/// operator sees their last search expanded again on second visit.
	/// </summary>
	public SearchTimeSpanViewModel SearchTimeSpan { get; set; } = new();

	/// <summary>
	/// Resource link to the configuration's Settings URL, used as the breadcrumb back-link.
	/// </summary>
	public string LogViewIdHref { get; set; } = string.Empty;

	/// <summary>
	/// Query-string fragment appended to <see cref="LogViewIdHref"/> for the breadcrumb
	/// (typically the persisted scroll position).
	/// </summary>
	public string LogViewIdHrefQuery { get; set; } = string.Empty;

	/// <summary>
	/// Pipe-separated JSON Pointer fields driving the empty-state and legend copy.
	/// </summary>
	public string GroupByFields { get; set; } = string.Empty;

	/// <summary>
	/// Empty-state copy when the configuration's source plugin does not implement
	/// <c>IStandardLogViewSource</c>. Mirrors Temp Window's <c>NotAvailableInfoText</c>
	/// translation.
	/// </summary>
	public string GroupByUnavailableMessage { get; set; } = string.Empty;

	/// <summary>
	/// The composed result groups. Each entry carries the verdict-bearing
	/// <see cref="EventGroupListResult.EventGroup"/> the narrow pipeline produced.
	/// </summary>
	public List<AckNakDiagnosticsGroup> Groups { get; set; } = [];

	/// <summary>
	/// Pagination state for the rendered groups (inherits the common PaginationViewModel).
	/// </summary>
	public PaginationViewModel Pagination { get; set; } = new();

	/// <summary>
	/// Page-size dropdown options.
	/// </summary>
	public List<AckNakDiagnosticsPageSize> PageSizes { get; set; } = [];

	/// <summary>
	/// Active filter state. v7.5.17 collapses this to a single page-local toggle that
	/// reveals singleton log-ends hidden by the v7.5.16 default narrow filter.
	/// </summary>
	public AckNakDiagnosticsFilter Filter { get; set; } = new();

	/// <summary>
	/// Localised hint copy shown above the filter pills. Kept as a property so the
	/// language toggle re-renders cleanly.
	/// </summary>
	public string NoGroupsListedMessage { get; set; } = string.Empty;

	/// <summary>
	/// Replaces the Temp Window page's <c>vvn-filter-pagination-notice</c>. Pills here are
	/// page-local aggregation toggles (Show non-chain groups / Active / MessageType /
	/// EndpointId / InterchangeId), not query-time predicates — every click re-aggregates
	/// against the surfaced events and always resets pagination to page 1. Shown always
	/// (the operator needs the contract regardless of whether anything is paginated).
	/// </summary>
	public string FilterPaginationNotice { get; set; } = string.Empty;

	/// <summary>
	/// Localised message shown when the configuration's LogView is not bound to a chain
	/// (no <c>AckExtractionJsonPath</c> / <c>NakExtractionJsonPath</c> / start-MessageType
	/// regex configured). Drives empty-state copy on the diagnostics page.
	/// </summary>
	public string ChainFilterUnavailableMessage { get; set; } = string.Empty;

	/// <summary>
	/// Soft-cap notice shown when the underlying temp-window search returned the maximum
	/// number of events but still leaves room for further pagination via the "Next" buttons
	/// (v7.5.17+). Empty when no soft-cap was applied.
	/// </summary>
	public string ScanTruncatedMessage { get; set; } = string.Empty;

	/// <summary>
	/// True when the underlying search truncated its result set at the configured
	/// scan-window ceiling (500). Drives MUST #2+#3 warning copy.
	/// </summary>
	public bool ScanTruncated { get; set; }

	/// <summary>
	/// True when the source plugin cannot support per-MessageType grouping (drives the
	/// "Group by unavailable" message instead of a populated groups list).
	/// </summary>
	public bool GroupByUnavailable { get; set; }

	/// <summary>
	/// True when no groups survived the search and no error was surfaced — the operator's
	/// default empty state. Drives the "No grouped events to display" message.
	/// </summary>
	public bool NoGroupsListed { get; set; }

	/// <summary>
	/// Transport-layer error (HTTP timeout/5xx/401/transport) to render in the shared error
	/// card consumed by commonPartials.mustache. Mirrors Temp Window behaviour (v7.5.15.4 P2.1):
	/// when non-null, the template suppresses the empty-state copy and the shared error-message
	/// partial prints the exception's <c>ExceptionMessage</c>. Null on the success path.
	/// </summary>
	public ActionError? Error { get; set; }

	/// <summary>
	/// Settings-echo block mirroring the Settings panel on the parent configuration's Settings
	/// page (config name, description, monitoring desc, endpoint matcher, window, schedules,
	/// ignore dates, output threshold). Surfaced under the diagnostics page's Results section
	/// so operators audit what the diagnostics ran under without bouncing back to Settings.
	/// </summary>
	public AckNakDiagnosticsSettings Settings { get; set; } = new();
}

/// <summary>
/// Per-PageSize-option entry on <see cref="AckNakDiagnosticsViewModel.PageSizes"/>.
/// </summary>
public class AckNakDiagnosticsPageSize
{
	/// <summary>
	/// The numeric value carried by this option (10 / 25 / 50 / 100 / 200 — matches Temp
	/// Window's available page-size set).
	/// </summary>
	public int Value { get; set; }

	/// <summary>
	/// True when this option is selected on the current page (set per-request from the
	/// request URL's <c>pageSize=</c> query string, default 25).
	/// </summary>
	public bool Selected { get; set; }
}

/// <summary>
/// Active filter pills applied to the BOD search (v7.5.16+). Each non-empty field becomes a
/// pill rendered above the group list; clicking the pill's close icon removes the filter and
/// re-renders the diagnostics result. Mirrors the existing logView filter pill pattern
/// (Active / BOD Number / Status / Source) but with ACK/NAK-specific dimensions.
/// </summary>
public class AckNakDiagnosticsFilter
{
	/// <summary>
	/// Chain-filter state. When true the result is narrowed to chain-bearing groups;
	/// when the operator toggles the pill off, the diagnostics result re-renders without
	/// the v7.5.17 default narrowing.
	/// </summary>
	public bool Active { get; set; }

	/// <summary>
	/// Per-MessageType filter. Operator clicks a group's MessageType badge to scope the
	/// result set to that group only. Empty when no operator filter is active.
	/// </summary>
	public string MessageType { get; set; } = string.Empty;

	/// <summary>
	/// Per-EndpointId filter. Operator clicks an endpoint chip in a group's expanded
	/// flow-viz Mermaid diagram (v7.5.17+) to surface that endpoint's row across every
	/// group. Empty when no operator filter is active.
	/// </summary>
	public string EndpointId { get; set; } = string.Empty;

	/// <summary>
	/// Per-InterchangeId filter. Operator clicks an interchange chip in a group's expanded
	/// flow-viz Mermaid diagram (v7.5.17+) to scope the result set to a single interchange
	/// that travelled through this group. Empty when no operator filter is active.
	/// </summary>
	public string InterchangeId { get; set; } = string.Empty;

	/// <summary>
	/// LEGACY (v7.5.15 / v7.5.16). Page-local toggle that reveals "dead-end" groups —
	/// class A (never-placed MessageType) and class B (EndpointId match but no
	/// interchange-id match) — that were hidden by the v7.5.17 default narrow filter.
	/// Hidden from the operator UI in v7.5.17; preserved in the model so existing tests
	/// and rendered HTML still bind.
	/// </summary>
	public bool ShowNonChainGroups { get; set; }
}

/// <summary>
/// View-model for a single group card on the diagnostics page. Wraps the underlying
/// <see cref="EventGroupListResult.EventGroup"/> with the per-group collapsed preview copy
/// (v7.5.16+) and per-group truncation notice (v7.5.17+).
/// </summary>
public class AckNakDiagnosticsGroup
{
	/// <summary>
	/// 1-based group index (drives the collapsed-card "Group N" badge).
	/// </summary>
	public int Index { get; set; }

	/// <summary>
	/// Concatenated group values (e.g. <c>"POInvoice"</c>) rendered into the collapsed card's
	/// title. Sourced from the underlying <c>EventGroup.Values.Items</c> entries.
	/// </summary>
	public string Values { get; set; } = string.Empty;

	/// <summary>
	/// Comma-separated field names matching <see cref="Values"/> (e.g.
	/// <c>"/UniqueMessageTypes/0/MessageType"</c>). Surfaced on the collapsed card as the
	/// per-column label so operators see which JSON Pointer the value belongs to.
	/// </summary>
	public string Fields { get; set; } = string.Empty;

	/// <summary>
	/// Combined inbound + outbound event count for the group.
	/// </summary>
	public int IncludedCount { get; set; }

	/// <summary>
	/// Number of events the per-step <c>EventFilterFactory</c> excluded (out-of-window,
	/// MessageType mismatch, etc.). Always zero for the diagnostics page — the narrow
	/// pipeline retains every event in the group for verdict classification.
	/// </summary>
	public int ExcludedCount { get; set; }

	/// <summary>
	/// Total event count in the group BEFORE truncation (D17, v7.5.17+). Equals the sum of
	/// any step's pre-truncation count — every step in the group matches the same events on
	/// the same correlation key, so the per-group count derives from any single step. Falls
	/// back to <see cref="IncludedCount"/> when no step reports pre-truncation telemetry.
	/// </summary>
	public long ServerEventCount { get; set; }

	/// <summary>
	/// True when the per-group default cap (<c>groupEventCap</c>, default 50) was applied
	/// before fan-out (v7.5.17+). Drives the "X events found in time window; cap reached"
	/// card-level badge + warning copy.
	/// </summary>
	public bool EventsTruncated { get; set; }

	/// <summary>
	/// Pre-formatted truncation notice rendered when <see cref="EventsTruncated"/> is true.
	/// Empty when not truncated. Bilingual — sourced from
	/// <c>ackNakResults.Group.EventsTruncated</c> with two <c>{0}</c> placeholders for
	/// <see cref="IncludedCount"/> and <see cref="ServerEventCount"/>.
	/// </summary>
	public string EventsTruncatedMessage { get; set; } = string.Empty;

	/// <summary>
	/// Pre-rendered Mermaid diagram for the v7.5.17 expanded flow-viz. Emitted as
	/// <c>MermaidDiagram.None</c> when the group has zero chain rows so the view-model
	/// can simply omit the <c>data-flowviz-diagram</c> attribute. Always rendered
	/// server-side per ADR-043.
	/// </summary>
	public MermaidDiagram Diagram { get; set; } = MermaidDiagram.None;

	/// <summary>
	/// True when the synthetic singleton-by-time fallback fired for this group (aggregated
	/// EndpointIds contain a transaction-log id but no chain row carries it AND no
	/// start-MessageType row is present). Surfaced as an inline warning banner on the row
	/// declaring the chain did not start at this node within the search window.
	/// </summary>
	public bool ChainNeverStarts { get; set; }

	/// <summary>
	/// The group's events (inbound + outbound, in step declaration order). Rendered via the
	/// shared <c>logview/result-events.mustache</c> partial with <c>Verdict</c> populated as the
	/// per-row badge column (ADR-049 T5 / v7.5.15+).
	/// </summary>
	public List<AckNakDiagnosticsEvent> Events { get; set; } = [];
}

/// <summary>
/// View-model for a single event row inside a group on the diagnostics page. Carries the
/// ResultEvent's display projections from the shared result-events.mustache partial, plus
/// the per-row verdict badge field driving the page's unique <c>Verdict</c> column.
/// </summary>
public class AckNakDiagnosticsEvent
{
	/// <summary>
	/// Raw EndpointId integer (used by the template for the per-row data attribute and any
	/// per-row deep-links).
	/// </summary>
	public int EndpointId { get; set; }

	/// <summary>
	/// Present-tense i18n label for the event's outcome. One of <c>"Recognized"</c>,
	/// <c>"Not recognized"</c>, <c>"Missing"</c>, <c>"Excluded"</c>, or <c>"Time window"</c>.
	/// Sourced from <c>ackNakResults.{en-US|sv-SE}.json</c> EventVerdict.* per
	/// <c>AckNakLogViewFeatureCoreTests.EventVerdict_I18nKeysExistInAllLocales</c>.
	/// </summary>
	public string Verdict { get; set; } = string.Empty;

	/// <summary>
	/// Source-side timestamp rendered via MomentController's eventTime modal.
	/// </summary>
	public string LogDateTime { get; set; } = string.Empty;

	/// <summary>
	/// UTC equivalent of <see cref="LogDateTime"/>.
	/// </summary>
	public string LogDateTimeUTC { get; set; } = string.Empty;

	/// <summary>
	/// Raw MessageType value (e.g. <c>"PO"</c>, <c>"POInvoice"</c>, <c>"POApperakKvitto"</c>).
	/// Rendered by the shared result-events.mustache partial's &lt;span class="badge bg-indigo"&gt;.
	/// </summary>
	public string MessageTypeName { get; set; } = string.Empty;

	/// <summary>
	/// Raw EndpointName value (e.g. <c>"LOGICMONITOR"</c>, <c>"ERP-System"</c>).
	/// </summary>
	public string EndpointName { get; set; } = string.Empty;

	/// <summary>
	/// Raw AttachmentUri value (may be empty when the source has no download).
	/// </summary>
	public string EndpointUri { get; set; } = string.Empty;

	/// <summary>
	/// Pre-rendered &lt;img&gt; tag for the event's direction icon (arrow_forward / arrow_back).
	/// </summary>
	public string Icon { get; set; } = string.Empty;

	/// <summary>
	/// Optional CSS class appended to the row (e.g. success / error / unknown / modified)
	/// when the event has been PII-replaced; empty otherwise.
	/// </summary>
	public string RowClass { get; set; } = string.Empty;

	/// <summary>
	/// Wildcard-action OptIn label (v7.5.17+) — 1-based step index this event bound to
	/// (e.g. <c>"Step 1 of 2"</c>), or empty for fixed-action events. Sourced from
	/// <c>ackNakDiagnostics.WildcardOptInLabel</c> /
	/// <c>ackNakDiagnostics.WildcardOptInLabelFormat</c> in the i18n bundles per ADR-046.
	/// </summary>
	public string StepLabel { get; set; } = string.Empty;

	/// <summary>
	/// True when this event passed the operator's filter set (per-step
	/// <c>EventFilterFactory.Validate</c> including window range, MessageType filter, etc.)
	/// and was rendered into the group's primary events list.
	/// </summary>
	public bool Included { get; set; }

	/// <summary>
	/// Human-readable verdict reason (v7.5.17+). Populated for every event in
	/// <see cref="AckNakDiagnosticsGroup.Events"/> so the operator can open a group and see
	/// WHY each event got the Started/Ack/Nak/Unknown/Modified label rather than just the
	/// final pill. Empty when the event was never visited by the chain (e.g. excluded by
	/// the per-group event cap). Bilingual via the diagnostics i18n bundle.
	/// </summary>
	public string Reason { get; set; } = string.Empty;

	/// <summary>
	/// v7.5.18+ render hook for the Ack/Nak decoder's NOT_PROCESSED reason detail. When the
	/// extractor failed, carries the full origin-targeted list (e.g.
	/// <c>"origin: TransactionLog.MessageType; tried: TransactionLog.MessageType, UniqueMessageTypes/0/MessageType; expected: Ack|Nak|&lt;empty&gt;; got: PO"</c>)
	/// surfaced via the verdict reason-detail modal. Empty when no extraction error
	/// occurred.
	/// </summary>
	public string Note { get; set; } = string.Empty;
}

/// <summary>
/// Settings-echo view-model for the ACK/NAK diagnostics page. Mirrors the configuration Settings
/// panel (name, description, monitoring desc, endpoint matching, window, schedules, ignore dates,
/// output threshold) so operators can audit what the diagnostics ran under without jumping back
/// to the parent configuration's Settings page (v7.5.16+).
/// </summary>
public class AckNakDiagnosticsSettings
{
	/// <summary>
	/// Configuration name shown as the panel header (matches Settings page heading).
	/// </summary>
	public string Name { get; set; } = string.Empty;

	/// <summary>
	/// Configuration description (operator-visible free text).
	/// </summary>
	public string Description { get; set; } = string.Empty;

	/// <summary>
	/// Persisted GET authentication method ID — matches the Settings page's
	/// <c>AuthenticationOptions</c> dropdown. <c>"Default"</c> represents the implicit
	/// "use plugin defaults"; explicit values surface as the labelled dropdown items.
	/// </summary>
	public string AuthenticationMethod { get; set; } = string.Empty;

	/// <summary>
	/// True when endpoint matching is enabled — drives the "Mine/Other endpoint filter" Settings row.
	/// </summary>
	public bool EndPointMatching { get; set; }

	/// <summary>
	/// Pre-formatted endpoint-matcher display (e.g. <c>"Mine (json-endpoint)"</c>,
	/// <c>"Exclude: [ERP-System,ERP-System GP]"</c>). Built server-side from the matcher
	/// fields so the view only renders.
	/// </summary>
	public string EndPointMatchingDisplay { get; set; } = string.Empty;

	/// <summary>
	/// LogView search window slug (e.g. <c>"1d"</c>, <c>"24h"</c>, <c>"7d"</c>) — drives
	/// the "Period" Settings row.
	/// </summary>
	public string SearchTimeSpan { get; set; } = string.Empty;

	/// <summary>
	/// ISO date for the window's start (yyyy-MM-dd) — drives the "Period From" Settings row.
	/// </summary>
	public string WindowFrom { get; set; } = string.Empty;

	/// <summary>
	/// ISO date for the window's end (yyyy-MM-dd, inclusive) — drives the "Period To" row.
	/// </summary>
	public string WindowTo { get; set; } = string.Empty;

	/// <summary>
	/// Clear date in UTC. Empty when no clear date is in effect.
	/// </summary>
	public string ClearDateTimeUTC { get; set; } = string.Empty;

	/// <summary>
	/// Grace window flavour: <c>"Forward"</c> (single number, no sign) or
	/// <c>"Around"</c> (paired "past/future" HH:mm). Empty when grace is disabled.
	/// </summary>
	public string Grace { get; set; } = string.Empty;

	/// <summary>
	/// True when the delayed-warning (grace) setting is enabled.
	/// </summary>
	public bool DelayedWarningEnabled { get; set; }

	/// <summary>
	/// Formatted grace display under the Forward / Around rule. Empty when disabled.
	/// </summary>
	public string DelayedWarningDisplay { get; set; } = string.Empty;

	/// <summary>
	/// Per-LogView monitoring flag echo — true when the per-endpoint monitoring schedules
	/// are currently active for this LogView.
	/// </summary>
	public bool SchedulingEnabled { get; set; }

	/// <summary>
	/// Defined schedule rows (mirrors the Schedule table on the Settings page). Empty when
	/// <see cref="SchedulingEnabled"/> is false or no schedules are configured.
	/// </summary>
	public List<ScheduleViewModel> Schedules { get; set; } = [];

	/// <summary>
	/// Count of defined schedules — surfaced as the "(N defined)" note next to the monitoring
	/// toggle.
	/// </summary>
	public int ScheduleCount { get; set; }

	/// <summary>
	/// Defined ignore-date rows (mirrors the Ignore Date table on the Settings page).
	/// </summary>
	public List<EventGroupListResult.IgnoreDate> IgnoreDates { get; set; } = [];

	/// <summary>
	/// Output-threshold set (<c>Maximum events in group: Show color at N events and Fail at M events</c>).
	/// </summary>
	public bool MaxEventsInGroupEnabled { get; set; }

	/// <summary>
	/// Configured "show color" event-count threshold. Empty when disabled.
	/// </summary>
	public string MaxEventsInGroupWarningThreshold { get; set; } = string.Empty;

	/// <summary>
	/// Configured "fail" event-count threshold. Empty when disabled.
	/// </summary>
	public string MaxEventsInGroupErrorThreshold { get; set; } = string.Empty;

	/// <summary>
	/// Persisted <c>MaxNumberOfMessageTypes</c> value used by the MessageType-based group
	/// lookup (e.g. <c>10</c>); <c>0</c> when the lookup is regex / JSON-Path driven.
	/// </summary>
	public int SearchMaxNumberOfGroups { get; set; }

	/// <summary>
	/// Per-step chain summary list (v7.5.18.1+, supersedes the v7.5.17
	/// <c>StartMessageTypes</c> string + <c>AckExtractionJsonPath</c> /
	/// <c>NakExtractionJsonPath</c> / <c>FailsafeExtractionJsonPath</c> / Time-Window
	/// envelope flat fields). ADR-047 dedup rule: every message type appears at most once
	/// across all steps.
	/// </summary>
	public List<AckNakDiagnosticsStep> Steps { get; set; } = [];

	/// <summary>
	/// v7.5.19 diagnostics echo — comma-separated synth MessageType list shown on the config
	/// echo panel. Static — never mutated by the diagnostics view. The diagnostics flow
	/// overrides the runtime <c>searchMessageTypes</c> locally per request based on
	/// <see cref="ServerSideNarrowingApplied"/>.
	/// </summary>
	public string ServerSideMessageTypes { get; set; } = string.Empty;

	/// <summary>
	/// v7.5.19 diagnostics echo — Disabled / MissingNAKNotRecognized /
	/// MissingAckNakNotRecognized, mirroring <c>LogViewNarrowingScope</c> user-facing
	/// labels. Static echo of the persisted config; not factored by the diagnostics toggle.
	/// </summary>
	public string ServerSideNarrowingScope { get; set; } = string.Empty;

	/// <summary>
	/// v7.5.19 diagnostics echo — "true" when the operator pinned
	/// <c>NarrowToChainMessageTypes = false</c> via secretsettings.json, "" when not pinned.
	/// Static echo of the persisted config.
	/// </summary>
	public string ServerSideNarrowingOptOut { get; set; } = string.Empty;

	/// <summary>
	/// v7.5.19 diagnostics echo — non-secret mirror of
	/// <c>LogViewSettings.ServerSideNarrowingConfigured</c>. True iff the per-config
	/// persisted key is explicitly true. Static.
	/// </summary>
	public bool ServerSideNarrowingConfigured { get; set; }

	/// <summary>
	/// v7.5.19 diagnostics flag — flips true when the searcher narrowed server-side for this
	/// run. Drives HTML/Text summary annotations. NEVER mutates persisted config.
	/// </summary>
	public bool ServerSideNarrowingApplied { get; set; }
}

/// <summary>
/// One step of the ACK/NAK chain (v7.5.18.1+). The diagnostics page renders one card per step;
/// the four-card UI replaces the v7.5.17 <c>Settings.Chain</c> wrapper. Mirrors the per-step
/// shape returned by <c>GET /evenGroup/result</c> within
/// <c>EventGroupListRequest.AckNakExtractorRules</c> (ADR-047).
/// </summary>
public class AckNakDiagnosticsStep
{
	/// <summary>
	/// 1-based step index (drives card-header badge).
	/// </summary>
	public int Index { get; set; }

	/// <summary>
	/// True for the step with <c>IsStart=true</c>. Drives a distinct badge / colour.
	/// </summary>
	public bool IsChainStart { get; set; }

	/// <summary>
	/// JSON Pointer the Ack/Nak decoder reads to recognize what the event is doing in this
	/// step (e.g. <c>"/TransactionLog/MessageType"</c>). For the chain-start step, this is
	/// the LogView-level <c>StartExtractionJsonPath</c> the server-side narrower filters
	/// on. Empty when LogView-level extraction isn't configured (legacy single-step
	/// configs).
	/// </summary>
	public string Label { get; set; } = string.Empty;

	/// <summary>
	/// Label-cell wrapping (v7.5.18.1 T5.6, D8). True when <see cref="MessageTypes"/> is
	/// non-empty — the cell renders <c>Step N · MessageTypes: &lt;a, b, c&gt;</c>.
	/// </summary>
	public bool HasMessageTypes { get; set; }

	/// <summary>
	/// Per-step MessageType list sourced from <c>Step.QueryField.Values</c>. Empty for the
	/// chain-start/legacy case where the LogView-level
	/// <c>StartMessageTypes</c> string still applies.
	/// </summary>
	public List<AckNakDiagnosticsMessageType> MessageTypes { get; set; } = [];

	/// <summary>
	/// Display-form MessageTypes string for callers that prefer a single line of text over
	/// the structured list. <c>"Expression.E0001a, Expression.E0001b"</c>.
	/// </summary>
	public string MessageTypesDisplay { get; set; } = string.Empty;

	/// <summary>
	/// Step EndPointId, comma-joined. Empty when no endpoint filter on this step
	/// (EndPointFilterVoided = true).
	/// </summary>
	public string EndPointId { get; set; } = string.Empty;

	/// <summary>
	/// "Endpoint filter voided — chain step has no EndPointId set." when
	/// <see cref="EndPointFilterVoided"/> is true; empty otherwise.
	/// </summary>
	public string EndPointNotice { get; set; } = string.Empty;

	/// <summary>
	/// True when the step has no <c>QueryField</c> OR its <c>QueryField</c> has zero
	/// <c>Values</c> (ADR-047 dedup rule: void MessageTypes is governed by master
	/// <c>MessageType</c>).
	/// </summary>
	public bool EndPointFilterVoided { get; set; }

	/// <summary>
	/// Formatted per-step warning time elapsed (e.g. <c>"1 h"</c>); empty when unset.
	/// </summary>
	public string WarningTimeSpan { get; set; } = string.Empty;

	/// <summary>
	/// Formatted per-step error time elapsed (e.g. <c>"4 h"</c>); empty when unset.
	/// </summary>
	public string ErrorTimeSpan { get; set; } = string.Empty;
}

/// <summary>
/// Per-MessageType value inside an <see cref="AckNakDiagnosticsStep.MessageTypes"/> list.
/// </summary>
public class AckNakDiagnosticsMessageType
{
	/// <summary>
	/// MessageType value (e.g. <c>"Expression.E0001a"</c>).
	/// </summary>
	public string Name { get; set; } = string.Empty;

	/// <summary>
	/// True when the operator left this row blank in the editing UI but the runtime
	/// declared a single blank template — synth renders this as a leading
	/// <c>"Format: "</c> empty-placeholder badge per ADR-047.
	/// </summary>
	public bool IsBlank { get; set; }
}

/// <summary>
/// Per-card view-model for the v7.5.18.1 ACK/NAK diagnostics Step 2 Duration Statistics
/// table (T5.7, D7). One row per step + one chain-wide row. Numeric fields carry pre-formatted
/// strings so the view does no math.
/// </summary>
public class DurationStatisticViewModel
{
	/// <summary>
	/// Row label — <c>"Step N"</c> or the localized <c>"Total Time"</c>.
	/// </summary>
	public string Name { get; set; } = string.Empty;

	/// <summary>
	/// Raw mean duration in ms formatted with invariant culture (e.g. <c>"76663917"</c>).
	/// </summary>
	public string LastDuration { get; set; } = string.Empty;

	/// <summary>
	/// Localized worst-case duration display (e.g. <c>"20 h 58 m"</c> or em-dash).
	/// </summary>
	public string MaxDurationTitle { get; set; } = string.Empty;

	/// <summary>
	/// Localized last-run local time, or <c>"Not run, no schedules found in defined period"</c>.
	/// </summary>
	public string LastRunTitle { get; set; } = string.Empty;

	/// <summary>
	/// Mustache-resolved Font Awesome CSS path for the schedule-state icon.
	/// </summary>
	public string ScheduleIcon { get; set; } = string.Empty;

	/// <summary>
	/// Raw last-run datetime string (input to MomentController's eventTime modal).
	/// </summary>
	public string LastRun { get; set; } = string.Empty;

	/// <summary>
	/// UTC equivalent of <see cref="LastRun"/>.
	/// </summary>
	public string LastRunUTC { get; set; } = string.Empty;

	/// <summary>
	/// Most recent clear datetime for the chain. For Step rows this is the chain-wide value;
	/// for the chain-wide row this is the same value.
	/// </summary>
	public string LastClearDateTime { get; set; } = string.Empty;

	/// <summary>
	/// UTC equivalent of <see cref="LastClearDateTime"/>.
	/// </summary>
	public string LastClearDateTimeUTC { get; set; } = string.Empty;

	/// <summary>
	/// Localized elapsed friendly duration.
	/// </summary>
	public string FriendlyDuration { get; set; } = string.Empty;
}
