using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.WebClientCore.Components
{
    /// <summary>
    /// Modal dialog that renders a Mermaid.js diagram for a CMDB entity, for an injected graph, or for
    /// pre-authored Mermaid source.
    /// 
    /// <para>
    /// The toolbar lets the user switch diagram type and layout direction, change traversal depth and relation
    /// limit, zoom, refresh, print, copy the Mermaid source and download the diagram as an image.
    /// </para>
    /// 
    /// <para>
    /// <strong>Icon rendering:</strong> The entity icon is shown as a Font Awesome icon next to the entity name in the
    /// modal header.
    /// </para>
    /// </summary>
    public class MermaidModal : ComponentBase, IAsyncDisposable
    {
        // ── Limits ──────────────────────────────────────────────────────────────

        private const int MinDepth = 1;
        /// <summary>
        /// Bounds for the depth stepper buttons and the number input's max. The Math.Clamp calls in
        /// OpenAsync and the depth handlers use the literals 1 and 9, so the range has to be
        /// changed in both places to stay consistent.
        /// </summary>
        private const int MaxDepth = 9;
        /// <summary>
        /// Open methods and RefreshAsync pass depth and limit values directly. Defaults in use come
        /// from the parameter defaults of OpenAsync and OpenFromJs, which are also 1 and 100.
        /// </summary>
        private const int DefaultDepth = 1;
        private const int DefaultRelationLimit = 100;
        /// <summary>
        /// Used only as the min and max attributes of the relation-limit input. The toolbar
        /// handlers clamp with the literals 100 and 500. OpenAsync accepts any positive limit as
        /// given, so a caller can open with 50 or 1000, and that value stays until the user touches
        /// the limit controls.
        /// </summary>
        private const int MinRelationLimit = 100;
        private const int MaxRelationLimit = 500;
        /// <summary>
        /// Step used by the double-arrow buttons. From 100, "&gt;&gt;" gives 110. "&lt;&lt;" at 100
        /// clamps back to 100, so AdjustRelationLimitAsync sees no change and schedules no refresh.
        /// </summary>
        private const int RelationLimitQuickStep = 10;

        // ── Injected services ───────────────────────────────────────────────────

        [Inject] private IJSRuntime JS { get; set; }
        /// <summary>
        /// Receives unexpected exceptions from the open, re-render and refresh paths. Image export
        /// failures are written to the console in DownloadAsync instead.
        /// </summary>
        [Inject] private ILogger<MermaidModal> Logger { get; set; }

        // ── Parameters ──────────────────────────────────────────────────────────

        /// <summary>
        /// The entity type to render. Must match the full CMDB type name, e.g. 'Integration', 'Service', 'System'.
        /// </summary>
        [Parameter] public string EntityType { get; set; } = string.Empty;

        /// <summary>
        /// The entity Id to use as the root of the diagram.
        /// </summary>
        [Parameter] public int EntityId { get; set; }

        // ── State ───────────────────────────────────────────────────────────────

        private bool _isVisible;
        /// <summary>
        /// Switches the dialog class between modal-xl and the full-screen layout polyfilled in
        /// ModalStyles. Every open method and CloseAsync reset it to false.
        /// </summary>
        private bool _isFullScreen;
        /// <summary>
        /// True while a JS render call is in flight. It shows the overlay in RenderBody. Each open,
        /// re-render and refresh path clears it in a finally block, so a thrown JS error still
        /// removes the spinner.
        /// </summary>
        private bool _isLoading;
        /// <summary>
        /// Guards SetDiagramTypeAsync and the rotate handlers against overlapping re-renders, and
        /// disables the diagram-type, rotate and refresh buttons while set. ToggleLabelsAsync and
        /// the zoom handlers do not check it.
        /// </summary>
        private bool _isRefreshing;
        /// <summary>
        /// Set for the whole of a download call. DownloadAsync returns at once while it is true, so
        /// a second click on a format does not start a parallel export.
        /// </summary>
        private bool _isDownloading;
        /// <summary>
        /// Sent to every JS render call. Nothing resets it on open or close, so the user's choice
        /// carries over to the next diagram.
        /// </summary>
        private bool _showLabels = true;
        /// <summary>
        /// Shows the "Copied!" badge on the copy button. CopySourceAsync clears it after two
        /// seconds, and the open methods and CloseAsync also clear it.
        /// </summary>
        private bool _copyFeedback;
        /// <summary>
        /// Traversal depth in hops, kept within 1–9 by every handler that writes it. It is sent to
        /// JS only in entity mode. The injected-graph open sets it to 1, and the source open leaves
        /// it unchanged.
        /// </summary>
        private int _depth = 1;
        /// <summary>
        /// Maximum number of relations the entity-mode initializer may return. When the result says
        /// the limit was hit, the warning built from RelationLimitWarningText is shown.
        /// </summary>
        private int _relationLimit = 100;
        /// <summary>
        /// Current zoom as a whole percentage. ApplyZoomAsync divides it by 100 for the JS scale
        /// factor. Every open and ReRenderAsync reset it to 100, because a new SVG starts at its
        /// natural size.
        /// </summary>
        private int _zoomPercent = 100;
        /// <summary>
        /// Mirrors "depth greater than 1" everywhere it is set, except in
        /// ToggleShowAllRelationsAsync, which sets it first and then derives depth from it (9 or
        /// 1).
        /// </summary>
        private bool _showAllRelations;
        /// <summary>
        /// The two mode flags are never both true. Each open method sets one and clears the other,
        /// and when both are false the modal is in entity mode. The toolbar, RefreshAsync and
        /// DownloadAsync branch on them.
        /// </summary>
        private bool _isSourceOnlyMode;
        private bool _isInjectedGraphMode;
        /// <summary>
        /// Only becomes true through ApplyMermaidDiagramResult when no error is set.
        /// RenderLimitWarning also hides it in injected-graph mode.
        /// </summary>
        private bool _isRelationLimitReached;
        /// <summary>
        /// Node count from the last successful result, or 0 after an error. A positive value
        /// switches the limit warning to the longer text that quotes the count.
        /// </summary>
        private int _lastReturnedNodeCount;
        /// <summary>
        /// Header text, built by BuildModalTitle. OpenAsync first shows the loading form and
        /// replaces it with the entity name from the JS result.
        /// </summary>
        private string _modalTitle = string.Empty;
        /// <summary>
        /// Non-empty means failure. RenderBody then shows this text in place of the diagram
        /// container, and the limit warning is suppressed. Most JS calls clear it first so the
        /// container is back in the DOM before the JS side draws.
        /// </summary>
        private string _errorMessage = string.Empty;
        /// <summary>
        /// Root entity captured by OpenAsync so that RefreshAsync can reload the same entity. The
        /// graph and source opens set these to empty and 0, since RefreshAsync does not reach the
        /// entity branch in those modes.
        /// </summary>
        private string _originalEntityType = string.Empty;
        private int _originalEntityId;
        /// <summary>
        /// Header fields. Values passed by the caller win. ApplyMermaidDiagramResult only fills the
        /// ones still blank after a successful render.
        /// </summary>
        private string _entityDescription = string.Empty;
        private string _entityWebSite = string.Empty;
        private string _parentSetName = string.Empty;
        /// <summary>
        /// A link to the parent set is rendered only for a positive id. A null or non-positive id
        /// shows the name as plain text.
        /// </summary>
        private int? _parentSetId;
        /// <summary>
        /// Kept so RefreshAsync can re-render source mode without the caller, and read by
        /// HasExtendedIconTokens for the footer note.
        /// </summary>
        private string _preAuthoredSource = string.Empty;
        /// <summary>
        /// Kept so RefreshAsync can re-send the same graph JSON to the JS initializer in
        /// injected-graph mode.
        /// </summary>
        private string _injectedGraphJson = string.Empty;
        /// <summary>
        /// Unique per component instance, so two modals on a page do not share a container. The "N"
        /// format gives 32 hex digits without hyphens, which is valid as an element id. Every JS
        /// call uses it to find the diagram.
        /// </summary>
        private string _containerId = $"mermaid-container-{Guid.NewGuid():N}";
        /// <summary>
        /// Imported lazily by whichever path needs it first: first render, an open method,
        /// ReRenderAsync or RefreshAsync. After that it is reused. The zoom, print, copy and
        /// download helpers do nothing while it is null.
        /// </summary>
        private IJSObjectReference _jsModule;
        /// <summary>
        /// Created on first render and handed to registerMermaidBridge so page script can call the
        /// JSInvokable methods. Disposed in DisposeAsync after the bridge is unregistered.
        /// </summary>
        private DotNetObjectReference<MermaidModal> _dotNetRef;

        // Diagram type and direction state — default to a top-down flowchart.
        private string _diagramType = "flowchart";
        /// <summary>
        /// Sent with every flowchart-like render. Like the diagram type, it is not reset on open,
        /// so the last chosen layout is reused.
        /// </summary>
        private string _direction = "TD";
        /// <summary>
        /// The array order is the rotation cycle: right turns go TD → LR → BT → RL → TD, and left
        /// turns go the other way.
        /// </summary>
        private static readonly string[] Directions = ["TD", "LR", "BT", "RL"];

        // Diagram types that support direction rotation.
        private static readonly HashSet<string> DirectionalDiagramTypes = new() { "flowchart", "dependency", "impact" };
        /// <summary>
        /// Controls only whether the rotate group is rendered. The current direction is still sent
        /// to JS for every diagram type.
        /// </summary>
        private static bool SupportsDirection(string diagramType) => DirectionalDiagramTypes.Contains(diagramType);

        // Diagram types preceded by a separator in the diagram type button group.
        private static readonly HashSet<string> FocusedViewTypes = new() { "dependency", "impact", "domainView" };

        // Per-diagram-type fitness returned by the JS render.
        private Dictionary<string, DiagramFitnessEntry> _diagramFitness;

        // Debounce CTS for depth / relationLimit changes — fires backend refresh 300 ms after user stops adjusting.
        private CancellationTokenSource _refreshDebounceCts;

        /// <summary>
        /// One entry of the per-type fitness map returned by the JS render. Enabled decides whether
        /// the type's button is clickable, and Reason is appended to its tooltip when it is not.
        /// </summary>
        private sealed class DiagramFitnessEntry
        {
            public bool Enabled { get; set; }
            public string Reason { get; set; }
        }

        /// <summary>
        /// Optional settings for OpenWithGraphAsync and OpenWithGraphFromJs; every member may be
        /// null. A blank EntityType becomes "C4Diagram", a null EntityId becomes 0, and the
        /// remaining strings become empty.
        /// </summary>
        public sealed class InjectedGraphOpenRequest
        {
            public string Description { get; set; }
            public string WebSite { get; set; }
            public string ParentSetName { get; set; }
            public int? ParentSetId { get; set; }
            public string EntityType { get; set; }
            public int? EntityId { get; set; }
        }

        /// <summary>
        /// IsC4MermaidSource looks for these at the start of any trimmed line, ignoring case. A
        /// match makes the source mode use the C4Diagram icon and the typed title.
        /// </summary>
        private static readonly string[] C4MermaidPrefixes =
        [
            "C4Context",
            "C4Container",
            "C4Component",
            "C4Deployment",
            "C4Dynamic"
        ];

        /// <summary>
        /// Drives the diagram-type button group in this order. Name is the key sent to JS and
        /// looked up in the fitness map. A single separator is drawn before the first name in
        /// FocusedViewTypes, which is "dependency".
        /// </summary>
        private static readonly (string Name, string Icon, string Tooltip)[] DiagramTypes =
        [
            (
                "flowchart",
                "far fa-fw fa-diagram-project",
                "Flowchart — the default all-purpose diagram. Renders entities as nodes and relations as directed edges. " +
                "Supports all topologies including cycles, and allows direction rotation (TB, LR, RL, BT) to find the clearest layout for your data."
            ),
            (
                "erDiagram",
                "far fa-fw fa-table-cells",
                "Entity-Relationship Diagram — models entities as ER tables with their attributes shown as rows. " +
                "Ideal when you want to inspect the properties of each CMDB entity and understand cardinality between them, " +
                "similar to a database schema view."
            ),
            (
                "mindmap",
                "far fa-fw fa-brain",
                "Mindmap — a radial tree centered on the focal entity. Perfect for exploring hierarchical relationships or " +
                "quickly seeing how one entity fans out to its neighbours. Requires an acyclic (tree-like) topology."
            ),
            (
                "c4",
                "far fa-fw fa-chart-diagram",
                "C4 Context Diagram — arranges entities as C4 system boxes grouped inside a boundary. " +
                "Useful for understanding system-level relationships when your CMDB contains software systems, services, or architectural components."
            ),
            (
                "architecture",
                "far fa-fw fa-city",
                "Architecture (beta) — a spatial layout that places entities in distinct horizontal layers based on their type. " +
                "Best for small, strictly layered topologies without cycles. Disabled automatically when the data contains cycles or too many nodes."
            ),
            (
                "classDiagram",
                "far fa-fw fa-sitemap",
                "Class Diagram — presents each entity as a UML class box with its attributes listed as members " +
                "and relations shown as UML associations. Great for a structured, compact view when you want to see entity details and connections side by side."
            ),
            (
                "dependency",
                "far fa-fw fa-link",
                "Dependency View — traces all dependency chains from the focal entity. Performs a bi-directional breadth-first search " +
                "to reveal both upstream providers and downstream consumers, filtering out unrelated nodes. " +
                "Use this to answer: what does this entity depend on, and what depends on it?"
            ),
            (
                "impact",
                "far fa-fw fa-bolt",
                "Impact View — highlights the downstream blast radius from the focal entity. Follows outgoing relations " +
                "to show every entity that would be affected if the focal entity fails or changes. " +
                "The focal entity is shown in red, directly impacted entities in orange, and unrelated entities are muted."
            ),
            (
                "domainView",
                "far fa-fw fa-object-group",
                "Domain View — groups entities by their CMDB type into separate C4 boundaries, showing only cross-type relations. " +
                "Useful for understanding how different domains (e.g. servers, applications, databases) interact with each other at a high level. " +
                "Requires at least two distinct entity types."
            ),
        ];

        // ── Toolbar state ───────────────────────────────────────────────────────

        /// <summary>
        /// Maps every known CMDB entity type to its Font Awesome icon class.
        /// Used to render the selected entity' icon next to its name in the toolbar header.
        /// </summary>
        private static readonly Dictionary<string, string> EntityTypeIcons = new(StringComparer.OrdinalIgnoreCase)
        {
            // ── Server system entities ──────────────────────────────────
            ["Integration"]                = "far fa-fw fa-puzzle-piece",
            ["Service"]                    = "far fa-fw fa-gear",
            ["System"]                     = "far fa-fw fa-cube",
            ["Contract"]                   = "far fa-fw fa-handshake",
            ["TransportContract"]          = "far fa-fw fa-handshake",
            ["MessageType"]                = "far fa-fw fa-file",
            ["EndPoint"]                   = "far fa-fw fa-sign-in-alt",
            ["Endpoint"]                   = "far fa-fw fa-sign-in-alt",
            ["BPM"]                        = "far fa-fw fa-arrow-progress",
            ["Domain"]                     = "far fa-fw fa-users-between-lines",
            ["Resource"]                   = "far fa-fw fa-lightbulb-on",

            // ── Monitor system entities ──────────────────────────────────
            ["MonitorAgent"]               = "far fa-fw fa-monitor-heart-rate",
            ["MonitorApplication"]         = "far fa-fw fa-box-open",
            ["MonitorCategory"]            = "far fa-fw fa-folder",
            ["MonitorResource"]            = "far fa-fw fa-lightbulb-on",
            ["MonitorCustomMetadata"]      = "far fa-fw fa-tags",
            ["AlarmPlugin"]                = "far fa-fw fa-plug-circle-bolt",
            ["MonitorAccessManagement"]    = "far fa-fw fa-desktop",
            ["MonitorStylesheet"]          = "far fa-fw fa-file-lines",

            // ── Log system entities ──────────────────────────────────────
            ["LogSearchField"]             = "far fa-fw fa-search-location",
            ["LogSearchFieldExpression"]   = "far fa-fw fa-search",
            ["LogMessageType"]             = "far fa-fw fa-file",
            ["LogEndpoint"]                = "far fa-fw fa-sign-in-alt",
            ["LogTransportContract"]       = "far fa-fw fa-handshake",
            ["LogAccessManagement"]        = "far fa-fw fa-search",
            ["LogStylesheet"]              = "far fa-fw fa-file-lines",
            ["LogRole"]                    = "far fa-fw fa-user-shield",
            ["LogAgent"]                   = "far fa-fw fa-archive",
            ["LogStatusCode"]              = "far fa-fw fa-flag",
            ["LogEventDetail"]             = "far fa-fw fa-list-alt",

            // ── C4 diagram entities ──────────────────────────────────────
            ["C4Diagram"]                  = "far fa-fw fa-chart-diagram",
            ["C4DiagramSet"]               = "far fa-fw fa-diagram-nested",

            // ── Access management entities ───────────────────────────────
            ["UserNotification"]           = "far fa-fw fa-bell",
            ["DisplayFieldConfiguration"]  = "far fa-fw fa-table-columns",
            ["DisplayField"]               = "far fa-fw fa-columns",
            ["TimeIntervalConfiguration"]  = "far fa-fw fa-clock",

            // ── Notification system entities ─────────────────────────────
            ["Alarm"]                      = "far fa-fw fa-triangle-exclamation",
            ["Role"]                       = "far fa-fw fa-user-shield",
            ["Article"]                    = "far fa-fw fa-newspaper",
            ["Tag"]                        = "far fa-fw fa-tag",
            ["TimeInterval"]               = "far fa-fw fa-stopwatch",
            ["ComponentType"]              = "far fa-fw fa-diagram-nested",
            ["C4ComponentType"]            = "far fa-fw fa-diagram-nested",
        };

        // Display name overrides — only for entity types whose class name differs from the Gallerel user-facing term.
        private static readonly Dictionary<string, string> EntityTypeDisplayNames = new(StringComparer.OrdinalIgnoreCase)
        {
            ["TransportContract"]         = "Transport Contract",
            ["MessageType"]               = "Message Type",
            ["EndPoint"]                  = "Endpoint",
            ["MonitorAgent"]              = "Monitoring Agent",
            ["MonitorApplication"]        = "Application",
            ["MonitorCategory"]           = "Category",
            ["MonitorResource"]           = "Resource",
            ["MonitorCustomMetadata"]     = "Custom Metadata",
            ["AlarmPlugin"]               = "Alarm Plugin",
            ["MonitorAccessManagement"]   = "Monitor View",
            ["MonitorStylesheet"]         = "Stylesheet",
            ["LogSearchField"]            = "Search Field",
            ["LogSearchFieldExpression"]  = "Search Field Expression",
            ["LogMessageType"]            = "Message Type",
            ["LogEndpoint"]               = "Endpoint",
            ["LogTransportContract"]      = "Transport Contract",
            ["LogAccessManagement"]       = "Log View",
            ["LogStylesheet"]             = "Stylesheet",
            ["LogAgent"]                  = "Log Agent",
            ["LogStatusCode"]             = "Log Status Code",
            ["LogEventDetail"]            = "Event Detail",
            ["C4DiagramSet"]              = "C4 Diagram Set",
            ["ComponentType"]             = "Component Type",
            ["C4ComponentType"]           = "Component Type",
        };

        /// <summary>Returns the CSS class for the current entity's Font Awesome icon, or a fallback.</summary>
        private string TitleIconClass =>
            EntityTypeIcons.GetValueOrDefault(EntityType, "far fa-fw fa-diagram-project");

        /// <summary>Returns true when the pre-authored Mermaid source contains extended icon tokens that are NOT part of Mermaid 11.15 native syntax.</summary>
        private bool HasExtendedIconTokens =>
            _isSourceOnlyMode
            && !string.IsNullOrEmpty(_preAuthoredSource)
            && (_preAuthoredSource.Contains("fa:fa-", StringComparison.OrdinalIgnoreCase)
                || _preAuthoredSource.Contains("img:/api/icons/", StringComparison.OrdinalIgnoreCase));

        /// <summary>Returns a descriptive tooltip for the current layout direction.</summary>
        private string DirectionTooltip => _direction switch
        {
            "TD" => "Current layout direction: Top to Bottom (TD)",
            "LR" => "Current layout direction: Left to Right (LR)",
            "BT" => "Current layout direction: Bottom to Top (BT)",
            "RL" => "Current layout direction: Right to Left (RL)",
            _    => $"Current layout direction: {_direction}"
        };

        /// <summary>
        /// Before any fitness map exists every type is enabled. After that, a type missing from the
        /// map still counts as enabled, and only an explicit Enabled=false entry disables its
        /// button.
        /// </summary>
        private bool IsDiagramEnabled(string key)
        {
            if (_diagramFitness is null) return true; // optimistic until first query fires
            return !_diagramFitness.TryGetValue(key, out var f) || f.Enabled;
        }

        /// <summary>
        /// Appends the reason only for a type that is explicitly disabled and has a non-blank
        /// reason. For example, the tooltip "Mindmap — …" with Reason "graph has cycles" becomes
        /// "Mindmap — … (disabled: graph has cycles)". Otherwise the tooltip is returned unchanged.
        /// </summary>
        private string GetDiagramTooltip(string key, string defaultTooltip)
        {
            if (_diagramFitness is not null
                && _diagramFitness.TryGetValue(key, out var f)
                && !f.Enabled
                && !string.IsNullOrWhiteSpace(f.Reason))
            {
                return $"{defaultTooltip} (disabled: {f.Reason})";
            }
            return defaultTooltip;
        }

        /// <summary>Returns a human-readable label for the current entity type.</summary>
        private string EntityTypeDisplayName =>
            EntityTypeDisplayNames.GetValueOrDefault(EntityType, EntityType);

        /// <summary>
        /// Splits on '\n' and trims each entry, which also strips a trailing '\r', so CRLF source
        /// is handled. Blank lines are dropped. The first line starting with any C4 prefix returns
        /// true. For "%% note\nC4Context\n title X" the second line matches. The test is a prefix
        /// check, so "C4ContextX" also counts.
        /// </summary>
        private static bool IsC4MermaidSource(string source)
        {
            if (string.IsNullOrWhiteSpace(source))
            {
                return false;
            }

            var lines = source.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            foreach (var line in lines)
            {
                foreach (var prefix in C4MermaidPrefixes)
                {
                    if (line.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Non-C4 source gets an empty type. BuildModalTitle then uses the untyped "Mermaid –
        /// title" form, and TitleIconClass falls back to the generic diagram icon.
        /// </summary>
        private static string ResolveSourceEntityType(string source)
        {
            return IsC4MermaidSource(source)
                ? "C4Diagram"
                : string.Empty;
        }

        /// <summary>
        /// Reads the EntityType property, so callers assign EntityType before calling. With no
        /// type: null title gives "Mermaid", and "Net" gives "Mermaid – Net". With type
        /// MessageType: loading gives "Mermaid – Message Type …". A title equal to the display name
        /// in any case gives "Mermaid – Message Type", and "Orders" gives "Mermaid – Message Type:
        /// Orders".
        /// </summary>
        private string BuildModalTitle(string title = null, bool isLoading = false)
        {
            var normalizedTitle = string.IsNullOrWhiteSpace(title)
                ? string.Empty
                : title.Trim();

            if (string.IsNullOrWhiteSpace(EntityType))
            {
                return string.IsNullOrWhiteSpace(normalizedTitle)
                    ? $"Mermaid"
                    : $"Mermaid – {normalizedTitle}";
            }

            // Uses the display-name override when one exists; otherwise the raw type string.
            var typedTitlePart = EntityTypeDisplayName;

            if (isLoading)
            {
                return $"Mermaid – {typedTitlePart} …";
            }

            if (string.IsNullOrWhiteSpace(normalizedTitle)
                || string.Equals(normalizedTitle, typedTitlePart, StringComparison.OrdinalIgnoreCase))
            {
                return $"Mermaid – {typedTitlePart}";
            }

            return $"Mermaid – {typedTitlePart}: {normalizedTitle}";
        }

        // ── Computed ────────────────────────────────────────────────────────────

        private string ModalDialogClass =>
            _isFullScreen ? "modal-dialog modal-fullscreen" : "modal-dialog modal-xl";

        /// <summary>
        /// With limit 100 and 87 nodes the text reads "…limit (100). Showing 87 related entities…".
        /// With a count of 0 the shorter sentence without a count is used.
        /// </summary>
        private string RelationLimitWarningText =>
            _lastReturnedNodeCount > 0
                ? $"Results are cropped at the current limit ({_relationLimit}). Showing {_lastReturnedNodeCount} related entities. Increase the limit to include more."
                : $"Results are cropped at the current limit ({_relationLimit}). Increase the limit to include more.";

        // ── JS bridge ────────────────────────────────────────────────────────────

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Runs once per component instance. It makes sure the module exists and registers the
            // .NET reference with it, so JS-initiated opens work even before any C# open method
            // has run.
            if (firstRender)
            {
                // The null-coalescing keeps a module that an earlier open call already imported
                // instead of importing a second copy.
                _jsModule = _jsModule ?? await JS.InvokeAsync<IJSObjectReference>("import", "./js/gallerel/mermaidModal.js");
                _dotNetRef = DotNetObjectReference.Create(this);
                await _jsModule.InvokeVoidAsync("registerMermaidBridge", _dotNetRef);
            }
        }

        /// <summary>
        /// JS entry point with the same defaults as OpenAsync. Depth and limit get the same
        /// clamping and fallback there.
        /// </summary>
        [JSInvokable]
        public async Task OpenFromJs(string entityType, int entityId, string description = null, string webSite = null, int depth = 1, int relationLimit = 100)
        {
            await OpenAsync(entityType, entityId, description, webSite, depth, relationLimit);
        }

        [JSInvokable]
        public async Task OpenWithSourceFromJs(string source, string title, string description = null)
        {
            await OpenWithSourceAsync(source, title, description);
        }

        /// <summary>
        /// Printing waits until the open call has finished, so the print job sees the rendered
        /// diagram. It runs even when the open set an error, in which case the error alert is what
        /// prints.
        /// </summary>
        [JSInvokable]
        public async Task OpenWithSourceAndPrintFromJs(string source, string title, string description = null)
        {
            await OpenWithSourceAsync(source, title, description);
            await PrintAsync();
        }

        [JSInvokable]
        public async Task OpenWithGraphFromJs(string graphJson, string title, InjectedGraphOpenRequest options = null)
        {
            await OpenWithGraphAsync(graphJson, title, options);
        }

        /// <summary>
        /// Ignores print requests from JS while the modal is hidden, so there is nothing stale to
        /// print.
        /// </summary>
        [JSInvokable]
        public async Task PrintFromJs()
        {
            if (_isVisible)
                await PrintAsync();
        }

        /// <summary>
        /// Lets the JS side, for example wheel or gesture zoom, report its scale. The range 10–400
        /// is wider than ZoomSteps, so the badge can show values between steps. The render is
        /// routed through InvokeAsync because the call arrives from interop rather than a UI event,
        /// and the returned task is not awaited.
        /// </summary>
        [JSInvokable]
        public void SetZoomFromJs(int percent)
        {
            _zoomPercent = Math.Clamp(percent, 10, 400);
            InvokeAsync(StateHasChanged);
        }

        // ── Public open methods ─────────────────────────────────────────────

        public async Task OpenAsync(string entityType, int entityId,
            string description = null, string webSite = null, int depth = 1, int relationLimit = 100)
        {
            // Entity-mode open. It resets mode flags, header fields, zoom, warnings and fitness,
            // shows the loading state, then asks JS to fetch and draw the graph rooted at the
            // given entity. Diagram type, direction and labels are left as they are.
            _isSourceOnlyMode = false;
            _isInjectedGraphMode = false;
            _preAuthoredSource = string.Empty;
            _injectedGraphJson = string.Empty;
            EntityType = entityType;
            _originalEntityType = entityType;
            _originalEntityId = entityId;
            EntityId = entityId;
            // Built after EntityType is assigned, since BuildModalTitle reads it. The loading form
            // stays until ApplyMermaidDiagramResult replaces it with the returned name.
            _modalTitle = BuildModalTitle(isLoading: true);
            _entityDescription = description ?? string.Empty;
            _entityWebSite = webSite ?? string.Empty;
            _parentSetName = string.Empty;
            _parentSetId = null;
            // Depth 0 becomes 1 and 12 becomes 9.
            _depth = Math.Clamp(depth, 1, 9);
            // Zero or negative limits fall back to 100. Positive values are not clamped to the
            // toolbar's 100–500 range.
            _relationLimit = relationLimit > 0 ? relationLimit : 100;
            _isVisible = true;
            _isFullScreen = false;
            // Keeps the "Max depth" toggle consistent with the requested depth, e.g. opening with
            // depth 3 shows it as active.
            _showAllRelations = _depth > 1;
            _copyFeedback = false;
            // NOTE: do NOT reset _diagramType here — preserve the last user-selected type
            // so the modal opens with the same diagram type the user had active before.
            // The same applies to _direction.
            _zoomPercent = 100;
            _isRelationLimitReached = false;
            _lastReturnedNodeCount = 0;
            // Cleared so all diagram-type buttons are optimistic while loading. Otherwise the
            // previous entity's disabled types would still show.
            _diagramFitness = null;
            _errorMessage = string.Empty;
            _isLoading = true;
            StateHasChanged();
            // StateHasChanged queues a render, and yielding lets it run before the JS call. The
            // modal and its container element then exist in the DOM when the initializer looks for
            // them.
            await Task.Yield();

            try
            {
                // Covers an open that arrives before first render has finished importing the
                // module.
                _jsModule = _jsModule ?? await JS.InvokeAsync<IJSObjectReference>("import", "./js/gallerel/mermaidModal.js");
                // Pass current toolbar state so the diagram renders with the same
                // diagram type and direction the user had active before.
                var result = await _jsModule.InvokeAsync<MermaidDiagramResult>("initializeMermaidDiagram",
                    _containerId, entityType, entityId, _diagramType, _direction, _showLabels, _depth, _relationLimit);

                // On success this also sets the fitness map, the limit flag and node count,
                // replaces the title with the entity name, and fills blank header fields.
                ApplyMermaidDiagramResult(result, updateTitle: true);
                if (string.IsNullOrWhiteSpace(_errorMessage))
                {
                    // Cache per-CMDB-type fitness from the render result only.
                    if (result?.DiagramFitness is not null)
                    {
                        _diagramFitness = result.DiagramFitness;
                        // The preserved diagram type may not fit this entity's data, e.g.
                        // "architecture" kept from a previous entity when this graph has cycles.
                        // In that case the modal falls back to flowchart and re-renders the
                        // already-fetched data.
                        if (_diagramFitness.TryGetValue(_diagramType, out var fitness) && !fitness.Enabled)
                        {
                            _diagramType = "flowchart";
                            await ReRenderAsync();
                        }
                    }
                }
            }
            catch (TaskCanceledException)
            {
                // Must come before the general catch, since TaskCanceledException derives from
                // Exception. The limit state is reset so no warning appears under the message.
                _errorMessage = "Loading the Mermaid diagram was cancelled.";
                _isRelationLimitReached = false;
                _lastReturnedNodeCount = 0;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Mermaid modal failed to load for {EntityType} {EntityId}",
                    entityType, entityId);
                _errorMessage = "Unable to load the Mermaid diagram right now. Please try again.";
                _isRelationLimitReached = false;
                _lastReturnedNodeCount = 0;
            }
            finally
            {
                // Runs after any fallback re-render too, so the overlay is gone whether the load
                // succeeded, failed or was cancelled.
                _isLoading = false;
                StateHasChanged();
            }
        }

        public async Task OpenWithGraphAsync(string graphJson, string title, InjectedGraphOpenRequest options = null)
        {
            // Graph-mode open: the caller supplies the whole graph as JSON, so traversal depth and
            // limit are fixed at their defaults, and RenderToolbar hides the traversal controls in
            // this mode.
            _isSourceOnlyMode = false;
            _isInjectedGraphMode = true;
            _preAuthoredSource = string.Empty;
            // Stored so RefreshAsync can rebuild the diagram without the caller.
            _injectedGraphJson = graphJson;
            // A graph with no stated type is treated as a C4 diagram for the icon and title.
            EntityType = string.IsNullOrWhiteSpace(options?.EntityType) ? "C4Diagram" : options.EntityType;
            _originalEntityType = string.Empty;
            // Cleared so that nothing entity-specific carries over from a previous entity-mode
            // open.
            _originalEntityId = 0;
            EntityId = options?.EntityId ?? 0;
            // The caller's title is used as given, in the typed form "Mermaid – {display name}:
            // {title}" unless it equals the display name.
            _modalTitle = BuildModalTitle(title: title);
            _entityDescription = options?.Description ?? string.Empty;
            _entityWebSite = options?.WebSite ?? string.Empty;
            _parentSetName = options?.ParentSetName ?? string.Empty;
            _parentSetId = options?.ParentSetId;
            _depth = 1;
            _relationLimit = 100;
            _isVisible = true;
            _isFullScreen = false;
            _showAllRelations = false;
            _copyFeedback = false;
            _zoomPercent = 100;
            _isRelationLimitReached = false;
            _lastReturnedNodeCount = 0;
            _diagramFitness = null;
            _errorMessage = string.Empty;
            _isLoading = true;
            StateHasChanged();
            await Task.Yield();

            try
            {
                _jsModule = _jsModule ?? await JS.InvokeAsync<IJSObjectReference>("import", "./js/gallerel/mermaidModal.js");
                // The JS side receives the graph JSON plus the type and id, which can mark the
                // focal entity. No depth or limit is sent.
                var result = await _jsModule.InvokeAsync<MermaidDiagramResult>("initializeMermaidDiagramFromData",
                    _containerId, graphJson, EntityType, EntityId, _diagramType, _direction, _showLabels);

                // updateTitle is false so the caller's title is kept. Description, web site and
                // parent set from options take precedence over the result's values.
                ApplyMermaidDiagramResult(result, updateTitle: false);
                if (string.IsNullOrWhiteSpace(_errorMessage) && result?.DiagramFitness is not null)
                {
                    _diagramFitness = result.DiagramFitness;
                    // Same fallback as in entity mode: a preserved diagram type that this graph
                    // cannot use switches to flowchart and re-renders.
                    if (_diagramFitness.TryGetValue(_diagramType, out var fitness) && !fitness.Enabled)
                    {
                        _diagramType = "flowchart";
                        await ReRenderAsync();
                    }
                }
            }
            catch (TaskCanceledException)
            {
                _errorMessage = "Loading the Mermaid diagram was cancelled.";
                _isRelationLimitReached = false;
                _lastReturnedNodeCount = 0;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Mermaid modal failed to load injected graph for {EntityType} {EntityId}", EntityType, EntityId);
                _errorMessage = "Unable to load the Mermaid diagram right now. Please try again.";
                _isRelationLimitReached = false;
                _lastReturnedNodeCount = 0;
            }
            finally
            {
                _isLoading = false;
                StateHasChanged();
            }
        }

        public async Task OpenWithSourceAsync(string source, string title, string description = null)
        {
            // Source-mode open: the text is drawn as written. The diagram controls and traversal
            // controls are hidden. Depth, limit, diagram type and direction are left untouched for
            // the next entity-mode open.
            _isSourceOnlyMode = true;
            _isInjectedGraphMode = false;
            _preAuthoredSource = source;
            _injectedGraphJson = string.Empty;
            // "C4Diagram" for C4 source, otherwise empty. The title and icon depend on this.
            EntityType = ResolveSourceEntityType(source);
            _originalEntityType = string.Empty;
            _originalEntityId = 0;
            EntityId = 0;
            _modalTitle = BuildModalTitle(title: title);
            _entityDescription = description ?? string.Empty;
            _entityWebSite = string.Empty;
            _parentSetName = string.Empty;
            _parentSetId = null;
            _isVisible = true;
            _isFullScreen = false;
            _showAllRelations = false;
            _copyFeedback = false;
            _zoomPercent = 100;
            _isRelationLimitReached = false;
            _lastReturnedNodeCount = 0;
            _diagramFitness = null;
            _errorMessage = string.Empty;
            _isLoading = true;
            StateHasChanged();
            await Task.Yield();

            try
            {
                _jsModule = _jsModule ?? await JS.InvokeAsync<IJSObjectReference>("import", "./js/gallerel/mermaidModal.js");
                // Only the container id and the source are sent. No fitness map or limit data
                // comes back, so only the error message is read from the result.
                var result = await _jsModule.InvokeAsync<MermaidDiagramResult>("initializeMermaidDiagramFromSource",
                    _containerId, source);

                // A null result or null message counts as success.
                _errorMessage = result?.ErrorMessage?.Trim() ?? string.Empty;
            }
            catch (TaskCanceledException)
            {
                _errorMessage = "Loading the Mermaid diagram was cancelled.";
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Mermaid modal failed to render source-only diagram for {EntityType} {EntityId}", EntityType, EntityId);
                _errorMessage = "Unable to load the Mermaid diagram right now. Please try again.";
            }
            finally
            {
                _isLoading = false;
                StateHasChanged();
            }
        }

        // ── Toolbar handlers ──────────────────────────────────────────────────

        private async Task SetDiagramTypeAsync(string diagramType)
        {
            // Clicking the active type, or any type while a render is in flight, does nothing.
            if (_diagramType == diagramType || _isRefreshing) return;
            _diagramType = diagramType;
            // Renders before the JS call so the new button shows as active while the diagram is
            // redrawn.
            StateHasChanged();
            await ReRenderAsync();
        }

        private async Task RotateDirectionRightAsync()
        {
            if (_isRefreshing) return;
            // An unknown direction gives index -1, which lands on TD (-1 + 1 = 0). From TD the
            // result is LR, and from RL it wraps to TD.
            var idx = Array.IndexOf(Directions, _direction);
            _direction = Directions[(idx + 1) % Directions.Length];
            StateHasChanged();
            await ReRenderAsync();
        }

        private async Task RotateDirectionLeftAsync()
        {
            if (_isRefreshing) return;
            var idx = Array.IndexOf(Directions, _direction);
            // Adds the array length before the modulo so the index never goes negative: from TD
            // (0) the result is (0 - 1 + 4) % 4 = 3, RL. An unknown direction gives -1 and lands
            // on BT (2).
            _direction = Directions[(idx - 1 + Directions.Length) % Directions.Length];
            StateHasChanged();
            await ReRenderAsync();
        }

        private async Task ToggleLabelsAsync()
        {
            // Sent with the next re-render. There is no _isRefreshing guard here, so toggling
            // during a render starts a second one.
            _showLabels = !_showLabels;
            StateHasChanged();
            await ReRenderAsync();
        }

        // Discrete zoom steps shared by ZoomIn / ZoomOut
        private static readonly int[] ZoomSteps = [25, 50, 75, 100, 125, 150, 200, 300];

        // Smart zoom: jump to next/previous preset within the shared step table
        private async Task ZoomInAsync()
        {
            // Moves to the first preset above the current value. 100 goes to 125, and 110 goes to
            // 125. At 300 or above no preset is larger, so the top preset 300 is used.
            var idx = Array.FindIndex(ZoomSteps, z => z > _zoomPercent);
            _zoomPercent = idx < 0 ? ZoomSteps[^1] : ZoomSteps[idx];
            StateHasChanged();
            await ApplyZoomAsync();
        }

        private async Task ZoomOutAsync()
        {
            // Moves to the last preset below the current value. 100 goes to 75, and 110 goes to
            // 100. At 25 or below no preset is smaller, so 25 is kept.
            var idx = Array.FindLastIndex(ZoomSteps, z => z < _zoomPercent);
            _zoomPercent = idx < 0 ? ZoomSteps[0] : ZoomSteps[idx];
            StateHasChanged();
            await ApplyZoomAsync();
        }

        private async Task ZoomResetAsync()
        {
            // Unlike zoom in and out, the reset also asks JS to clear any panning, so the diagram
            // returns to its origin.
            _zoomPercent = 100;
            StateHasChanged();
            await ApplyZoomAsync(resetPan: true);
        }

        private async Task ApplyZoomAsync(bool resetPan = false)
        {
            // No-op until the module is imported. The percentage is turned into a scale factor,
            // e.g. 125 becomes 1.25.
            if (_jsModule is not null)
            {
                await _jsModule.InvokeVoidAsync(
                    "setMermaidZoom", _containerId, _zoomPercent / 100.0, resetPan);
            }
        }

        // ── Diagram actions ───────────────────────────────────────────────────

        private async Task ReRenderAsync()
        {
            // Redraws the data the JS side already holds with the current type, direction and
            // labels, without fetching again. The error is cleared first so RenderBody puts the
            // container back before JS draws into it.
            _isRefreshing = true;
            _isLoading = true;
            _errorMessage = string.Empty;
            // Reset zoom transform — new SVG has natural size so stale pan would misplace it
            _zoomPercent = 100;
            StateHasChanged();

            try
            {
                _jsModule = _jsModule ?? await JS.InvokeAsync<IJSObjectReference>("import", "./js/gallerel/mermaidModal.js");
                var result = await _jsModule.InvokeAsync<MermaidDiagramResult>("reRenderMermaidDiagram",
                    _containerId, _diagramType, _direction, _showLabels);

                // A failed re-render leaves the message in place, which hides the container until
                // the next successful call.
                _errorMessage = result?.ErrorMessage?.Trim() ?? string.Empty;
            }
            catch (TaskCanceledException)
            {
                // Same catch order as the open methods: the cancellation case must precede the
                // general one.
                _errorMessage = "Rendering the Mermaid diagram was cancelled.";
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Mermaid modal failed to re-render for {EntityType} {EntityId}", EntityType, EntityId);
                _errorMessage = "Unable to render the Mermaid diagram right now. Please try again.";
            }
            finally
            {
                _isLoading = false;
                // Both flags are cleared together, re-enabling the diagram-type, rotate and
                // refresh buttons.
                _isRefreshing = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Synchronous, so no StateHasChanged is needed: the event callback created for it
        /// re-renders the component after it runs.
        /// </summary>
        private void ToggleFullScreen() => _isFullScreen = !_isFullScreen;

        private async Task PrintAsync()
        {
            // The JS function receives no container id. The print styles show the active modal
            // while the body carries the mermaid-printing class.
            if (_jsModule is not null)
                await _jsModule.InvokeVoidAsync("printMermaidContent");
        }

        private async Task CopySourceAsync()
        {
            if (_jsModule is not null)
            {
                // The badge appears only when JS reports success. The handler stays awaited for
                // the two-second delay before clearing it.
                var success = await _jsModule.InvokeAsync<bool>("copyMermaidSource", _containerId);
                if (success)
                {
                    _copyFeedback = true;
                    StateHasChanged();
                    await Task.Delay(2000);
                    _copyFeedback = false;
                    StateHasChanged();
                }
            }
        }

        private async Task DownloadAsync(string format)
        {
            // Also returns when the module was never imported. The flag makes repeated clicks
            // during an export no-ops.
            if (_jsModule is null || _isDownloading)
                return;

            _isDownloading = true;
            StateHasChanged();
            try
            {
                // Base file name by mode: source mode uses "mermaid-diagram", graph mode
                // "mermaid-custom-graph", and entity mode combines type and id, e.g. Service 42
                // gives "mermaid-Service-42".
                var fileId = "mermaid-diagram";
                if (_isInjectedGraphMode)
                    fileId = "mermaid-custom-graph";
                else if (!_isSourceOnlyMode)
                    fileId = $"mermaid-{EntityType}-{EntityId}";
                var result = await _jsModule.InvokeAsync<bool>("downloadMermaidImage", _containerId, format, fileId);
                // The JS function returns false for a failed export. This is only written to the
                // console; the UI shows no message.
                if (!result)
                    Console.WriteLine($"Mermaid image export failed for format '{format}'.");
            }
            catch (JSException ex)
            {
                Console.WriteLine($"Mermaid image export JS error: {ex.Message}");
            }
            catch (TaskCanceledException)
            {
                // User cancelled — reset state and return silently
            }
            finally
            {
                // Clears the overlay however the export ended.
                _isDownloading = false;
                StateHasChanged();
            }
        }

        private void CancelDownload()
        {
            // Only hides the overlay and clears the flag. The awaited JS export in DownloadAsync
            // still runs to completion, and its finally block clears the flag again.
            _isDownloading = false;
            StateHasChanged();
        }

        private async Task RefreshAsync()
        {
            // Reloads according to the current mode. The refresh icon spins and the buttons are
            // disabled while _isRefreshing is true.
            _isRefreshing = true;
            StateHasChanged();

            try
            {
                // Source mode re-runs the source renderer with the stored text. The early return
                // still passes through the finally block, which clears both flags.
                if (_isSourceOnlyMode)
                {
                    _isLoading = true;
                    _errorMessage = string.Empty;
                    StateHasChanged();
                    _jsModule = _jsModule ?? await JS.InvokeAsync<IJSObjectReference>("import", "./js/gallerel/mermaidModal.js");
                    var result = await _jsModule.InvokeAsync<MermaidDiagramResult>("initializeMermaidDiagramFromSource",
                        _containerId, _preAuthoredSource);

                    _errorMessage = result?.ErrorMessage?.Trim() ?? string.Empty;
                    return;
                }

                // Graph mode re-sends the stored JSON with the current type, direction and labels.
                // The title is kept, and the fitness map is replaced from the result.
                if (_isInjectedGraphMode)
                {
                    _isLoading = true;
                    _errorMessage = string.Empty;
                    StateHasChanged();

                    _jsModule = _jsModule ?? await JS.InvokeAsync<IJSObjectReference>("import", "./js/gallerel/mermaidModal.js");
                    var result = await _jsModule.InvokeAsync<MermaidDiagramResult>("initializeMermaidDiagramFromData",
                        _containerId, _injectedGraphJson, EntityType, EntityId, _diagramType, _direction, _showLabels);

                    ApplyMermaidDiagramResult(result, updateTitle: false);
                    return;
                }

                // Entity mode re-enters OpenAsync with the original root and the current depth and
                // limit. That resets zoom and full-screen, clears fitness, and handles its own
                // errors. It also sets _isLoading itself, which is why this branch does not.
                await OpenAsync(_originalEntityType, _originalEntityId, _entityDescription, _entityWebSite, _depth, _relationLimit);
            }
            catch (TaskCanceledException)
            {
                // Reached mostly from the source and graph branches, because OpenAsync catches its
                // own failures.
                _errorMessage = "Refreshing the Mermaid diagram was cancelled.";
                _isRelationLimitReached = false;
                _lastReturnedNodeCount = 0;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Mermaid modal refresh failed for {EntityType} {EntityId}", EntityType, EntityId);
                _errorMessage = "Unable to refresh the Mermaid diagram right now. Please try again.";
                _isRelationLimitReached = false;
                _lastReturnedNodeCount = 0;
            }
            finally
            {
                _isLoading = false;
                _isRefreshing = false;
                StateHasChanged();
            }
        }

        private void ApplyMermaidDiagramResult(MermaidDiagramResult result, bool updateTitle)
        {
            // Used after every entity and graph render. The message is trimmed, so a
            // whitespace-only message counts as success.
            _errorMessage = result?.ErrorMessage?.Trim() ?? string.Empty;
            // The limit flag and node count are only trusted from a successful result. After an
            // error both read false and 0.
            _isRelationLimitReached = string.IsNullOrWhiteSpace(_errorMessage) && (result?.IsLimitReached ?? false);
            _lastReturnedNodeCount = string.IsNullOrWhiteSpace(_errorMessage) ? (result?.NodeCount ?? 0) : 0;
            // Overwritten even when null. A result without fitness therefore makes every type
            // button enabled again.
            _diagramFitness = result?.DiagramFitness;

            // On error the title and header fields keep whatever the open method set.
            if (!string.IsNullOrWhiteSpace(_errorMessage))
            {
                return;
            }

            // Only entity-mode opens ask for this. It turns the loading title into the entity's
            // name, e.g. "Mermaid – Service: Billing".
            if (updateTitle && result is not null && !string.IsNullOrEmpty(result.Name))
            {
                _modalTitle = BuildModalTitle(title: result.Name);
            }

            // Caller-supplied values are never overwritten. Only blank fields are filled from the
            // result.
            if (string.IsNullOrWhiteSpace(_entityDescription)
                && !string.IsNullOrWhiteSpace(result?.Description))
            {
                _entityDescription = result.Description;
            }

            if (string.IsNullOrWhiteSpace(_entityWebSite)
                && !string.IsNullOrWhiteSpace(result?.WebSite))
            {
                _entityWebSite = result.WebSite;
            }

            if (string.IsNullOrWhiteSpace(_parentSetName))
            {
                // Unlike description and web site, a missing name from the result sets this to
                // empty rather than leaving it untouched.
                _parentSetName = result?.ParentSetName ?? string.Empty;
            }

            if (!_parentSetId.HasValue)
            {
                // Only filled when no id was supplied, e.g. through
                // InjectedGraphOpenRequest.ParentSetId.
                _parentSetId = result?.ParentSetId;
            }
        }

        /// <summary>Toggle "Max depth" on/off: enables maximum traversal (depth 9) or resets to default (depth 1).</summary>
        private async Task ToggleShowAllRelationsAsync()
        {
            // Turning the toggle off always drops depth to 1, even if the user had typed 5 before
            // turning it on.
            _showAllRelations = !_showAllRelations;
            _depth = _showAllRelations ? 9 : 1;
            await DebouncedRefreshAsync();
        }

        /// <summary>Handle manual depth number input (bind:after updates _depth before this is called).</summary>
        private async Task OnDepthBindChangedAsync()
        {
            // The binder may deliver any integer. Typing 15 becomes 9, typing 0 becomes 1, and the
            // toggle follows depth > 1.
            _depth = Math.Clamp(_depth, 1, 9);
            _showAllRelations = _depth > 1;
            await DebouncedRefreshAsync();
        }

        /// <summary>Decrement or increment depth by <paramref name="delta"/> and schedule a debounced refresh.</summary>
        private async Task AdjustDepthAsync(int delta)
        {
            // At a bound the clamp returns the same value, e.g. pressing ">" at depth 9, and no
            // refresh is scheduled. The stepper buttons are also disabled at the bounds.
            var next = Math.Clamp(_depth + delta, 1, 9);
            if (next == _depth) return;
            _depth = next;
            _showAllRelations = _depth > 1;
            await DebouncedRefreshAsync();
        }

        /// <summary>Handle manual relation-limit number input (bind:after updates _relationLimit before this is called).</summary>
        private async Task OnRelationLimitBindChangedAsync()
        {
            // A typed 50 becomes 100 and 900 becomes 500 before the debounced refresh.
            _relationLimit = Math.Clamp(_relationLimit, 100, 500);
            await DebouncedRefreshAsync();
        }

        /// <summary>Decrement or increment relation limit by <paramref name="delta"/> and schedule a debounced refresh.</summary>
        private async Task AdjustRelationLimitAsync(int delta)
        {
            // 495 plus 10 gives 500, and 500 plus 1 stays 500 and returns without refreshing.
            // These buttons are not disabled at the bounds, so clicks there simply do nothing.
            var next = Math.Clamp(_relationLimit + delta, 100, 500);
            if (next == _relationLimit) return;
            _relationLimit = next;
            await DebouncedRefreshAsync();
        }

        /// <summary>Cancels any pending debounce timer and schedules a refresh 300 ms after the last call.</summary>
        private async Task DebouncedRefreshAsync()
        {
            // Each call cancels the previous wait, so only the last change in a burst survives.
            // Three quick clicks within 300 ms cause one refresh with the final depth or limit.
            _refreshDebounceCts?.Cancel();
            _refreshDebounceCts = new CancellationTokenSource();
            var token = _refreshDebounceCts.Token;

            try
            {
                // Cancelling the token makes the delay throw TaskCanceledException, which the
                // catch below discards. RefreshAsync catches its own errors.
                await Task.Delay(300, token);
                await RefreshAsync();
            }
            catch (TaskCanceledException)
            {
                // Superseded by a newer depth/limit change — discard silently.
            }
        }

        private async Task CloseAsync()
        {
            // Cancels a pending debounced refresh. Otherwise an entity-mode refresh would call
            // OpenAsync after closing and set _isVisible back to true.
            _refreshDebounceCts?.Cancel();

            if (_jsModule is not null)
            {
                // Lets the JS side release whatever it attached to this container before the
                // element leaves the DOM on the next render.
                await _jsModule.InvokeVoidAsync("destroyMermaidDiagram", _containerId);
            }

            // Diagram type, direction, labels, depth and limit are not reset, so they apply to the
            // next open.
            _isVisible = false;
            _isFullScreen = false;
            _copyFeedback = false;
            _isLoading = false;
            _isSourceOnlyMode = false;
            _isInjectedGraphMode = false;
            _preAuthoredSource = string.Empty;
            _injectedGraphJson = string.Empty;
            _errorMessage = string.Empty;
            StateHasChanged();
        }

        private async Task HandleKeyDown(KeyboardEventArgs e)
        {
            // The handler is attached to the outer modal element, so Escape only closes the modal
            // while focus is inside it.
            if (e.Key == "Escape")
                await CloseAsync();
        }

        /// <summary>
        /// Unregisters the bridge before the .NET reference is disposed, so JS stops calling into
        /// this instance. A disconnected client, where interop calls throw JSDisconnectedException,
        /// is tolerated.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            if (_jsModule is not null)
            {
                try
                {
                    await _jsModule.InvokeVoidAsync("unregisterMermaidBridge");
                    await _jsModule.InvokeVoidAsync("destroyMermaidDiagram", _containerId);
                    await _jsModule.DisposeAsync();
                }
                catch (JSDisconnectedException)
                {
                    // Client already disconnected — ignore
                }
            }

            // Cancels any pending debounce before disposing its token source, so a waiting refresh
            // ends through its cancellation catch.
            _refreshDebounceCts?.Cancel();
            _refreshDebounceCts?.Dispose();
            _dotNetRef?.Dispose();
            // The class has no finalizer. This call stops the finalizer for derived types that add
            // one.
            GC.SuppressFinalize(this);
        }

        // ── Rendering ─────────────────────────────────────────────────────────

        private EventCallback<MouseEventArgs> OnClick(Func<Task> handler) =>
            EventCallback.Factory.Create<MouseEventArgs>(this, handler);

        /// <summary>
        /// When hidden, only the style block is emitted, so the hidden component leaves no dialog
        /// markup in the page. Each section is rendered in its own region, so its sequence numbers
        /// start at 0 without clashing with the ones used here.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (_isVisible)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "modal show d-block mermaid-modal-active");
                builder.AddAttribute(2, "tabindex", "-1");
                builder.AddAttribute(3, "role", "dialog");
                builder.AddAttribute(4, "aria-labelledby", "mermaidModalTitle");
                // Attached to the outer modal element; see HandleKeyDown.
                builder.AddAttribute(5, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", ModalDialogClass);
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "modal-content");

                RenderHeader(builder, 10);
                RenderEntityInfo(builder, 11);
                RenderToolbar(builder, 12);
                RenderLimitWarning(builder, 13);
                RenderBody(builder, 14);
                RenderFooter(builder, 15);

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                // The backdrop is a sibling emitted after the dialog. Its z-index sits below
                // .mermaid-modal-active, so it covers the page but not the modal.
                builder.AddMarkupContent(16, "<div class=\"modal-backdrop fade show mermaid-modal-backdrop\"></div>");
            }

            // Emitted in both branches, so the styles stay in the page while the modal is closed.
            builder.AddMarkupContent(17, ModalStyles);
        }

        private void RenderHeader(RenderTreeBuilder builder, int sequence)
        {
            // The region gives this section its own sequence space, so the numbers 0–20 here do
            // not collide with those of other sections.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal-header py-2 align-items-center");

            builder.OpenElement(2, "h5");
            builder.AddAttribute(3, "class", "modal-title mb-0 d-flex align-items-center");
            builder.AddAttribute(4, "id", "mermaidModalTitle");
            builder.OpenElement(5, "i");
            // Comes from EntityTypeIcons by case-insensitive lookup, with the generic diagram icon
            // for unknown or empty types.
            builder.AddAttribute(6, "class", TitleIconClass);
            builder.CloseElement();
            builder.AddContent(7, " ");
            builder.AddContent(8, _modalTitle);
            builder.CloseElement();

            builder.OpenElement(9, "a");
            builder.AddAttribute(10, "class", "close mr-0 pr-2");
            builder.AddAttribute(11, "style", "line-height:2em;font-size:1em");
            builder.AddAttribute(12, "title", _isFullScreen ? "Restore" : "Maximize");
            // The button's icon and title flip between expand/Maximize and compress/Restore with
            // the current state.
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleFullScreen));
            builder.OpenElement(14, "i");
            builder.AddAttribute(15, "class", _isFullScreen ? "fa fa-lg fa-compress" : "fa fa-lg fa-expand");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(16, "a");
            builder.AddAttribute(17, "class", "close ml-0 pl-2");
            builder.AddAttribute(18, "style", "line-height:1.3em");
            builder.AddAttribute(19, "onclick", OnClick(CloseAsync));
            builder.AddMarkupContent(20, "<i class=\"far fa-times\"></i>");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseRegion();
        }

        private static bool IsWebLinkAllowed(string url) =>
            Uri.TryCreate(url?.Trim(), UriKind.Absolute, out var uri)
            && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

        private void RenderEntityInfo(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            // The info strip is skipped entirely when all three fields are blank.
            var hasDescription = !string.IsNullOrWhiteSpace(_entityDescription);
            var hasWebSite = !string.IsNullOrWhiteSpace(_entityWebSite);
            var hasParentSet = !string.IsNullOrWhiteSpace(_parentSetName);

            if (hasDescription || hasWebSite || hasParentSet)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "px-3 pt-1 pb-0 small border-bottom");

                if (hasDescription)
                {
                    builder.OpenElement(2, "div");
                    builder.AddAttribute(3, "class", "text-muted");
                    builder.AddMarkupContent(4, "<i class=\"far fa-fw fa-quote-right\"></i> ");
                    // AddContent adds plain text, so markup in the description is not interpreted.
                    builder.AddContent(5, _entityDescription);
                    builder.CloseElement();
                }

                if (hasWebSite)
                {
                    builder.OpenElement(6, "div");
                    builder.AddMarkupContent(7, "<i class=\"far fa-fw fa-globe\"></i> ");
                    builder.OpenElement(8, "a");
                    // A null value makes Blazor omit the href attribute, leaving a non-navigating
                    // anchor that still shows the URL text.
                    builder.AddAttribute(9, "href", IsWebLinkAllowed(_entityWebSite) ? _entityWebSite : null);
                    builder.AddAttribute(10, "target", "_blank");
                    builder.AddContent(11, _entityWebSite);
                    builder.AddContent(12, " ");
                    builder.AddMarkupContent(13, "<sup><i class=\"far fa-external-link\"></i></sup>");
                    builder.CloseElement();
                    builder.CloseElement();
                }

                if (hasParentSet)
                {
                    builder.OpenElement(14, "div");
                    builder.AddAttribute(15, "class", "text-muted");
                    builder.AddMarkupContent(16, "<i class=\"far fa-fw fa-chart-diagram\"></i> <i class=\"far fa-fw fa-arrow-right\"></i> <i class=\"far fa-fw fa-diagram-nested\"></i>");
                    // Only a positive id produces a link to the set page; otherwise the name is
                    // shown in a span.
                    if (_parentSetId.HasValue && _parentSetId.Value > 0)
                    {
                        builder.OpenElement(17, "a");
                        builder.AddAttribute(18, "href", $"/Repository/C4DiagramSets/{_parentSetId.Value}");
                        builder.AddContent(19, _parentSetName);
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(20, "span");
                        builder.AddContent(21, _parentSetName);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }

                builder.CloseElement();
            }
            builder.CloseRegion();
        }

        private void RenderToolbar(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal-toolbar px-3 py-1 border-bottom");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "d-flex align-items-center modal-toolbar-inner");

            // Source mode hides the diagram controls because the source fixes its own type. Graph
            // mode keeps them but hides the traversal controls, since depth and limit only apply
            // to entity loads.
            if (!_isSourceOnlyMode)
                RenderDiagramControls(builder, 4);

            if (!_isSourceOnlyMode && !_isInjectedGraphMode)
                RenderTraversalControls(builder, 5);

            // Zoom, refresh, print, copy and download are available in every mode.
            RenderViewActions(builder, 6);

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderDiagramControls(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "btn-group btn-group-sm mr-2");
            builder.AddAttribute(2, "role", "group");
            builder.AddAttribute(3, "aria-label", "Diagram type");
            // Ensures the separator is drawn once, before the first focused-view type, even though
            // three such types follow.
            var separatorAdded = false;
            foreach (var diagram in DiagramTypes)
            {
                if (!separatorAdded && FocusedViewTypes.Contains(diagram.Name))
                {
                    separatorAdded = true;
                    builder.AddMarkupContent(4, "<span class=\"border-left mx-1\" style=\"align-self:stretch;\"></span>");
                }

                var enabled = IsDiagramEnabled(diagram.Name);
                // The active type keeps the active style even when the fitness map disables it.
                // Other types get the enabled or disabled style.
                var buttonClass = diagram.Name == _diagramType
                    ? "btn mermaid-diagram-btn mermaid-diagram-btn-active"
                    : enabled
                        ? "btn mermaid-diagram-btn mermaid-diagram-btn-enabled"
                        : "btn mermaid-diagram-btn mermaid-diagram-btn-disabled";

                builder.OpenElement(5, "button");
                builder.AddAttribute(6, "type", "button");
                builder.AddAttribute(7, "class", buttonClass);
                builder.AddAttribute(8, "title", GetDiagramTooltip(diagram.Name, diagram.Tooltip));
                // Disabled buttons cannot fire their click, so SetDiagramTypeAsync is only reached
                // for enabled types.
                builder.AddAttribute(9, "disabled", _isRefreshing || !enabled);
                // Each iteration captures its own foreach variable, so every button's lambda
                // refers to its own diagram name.
                builder.AddAttribute(10, "onclick", OnClick(() => SetDiagramTypeAsync(diagram.Name)));
                builder.OpenElement(11, "i");
                builder.AddAttribute(12, "class", diagram.Icon);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // The rotate group exists only for types in DirectionalDiagramTypes.
            if (SupportsDirection(_diagramType))
            {
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "btn-group btn-group-sm mr-2");
                builder.AddAttribute(15, "role", "group");
                builder.AddAttribute(16, "aria-label", "Rotate direction");

                builder.OpenElement(17, "button");
                builder.AddAttribute(18, "type", "button");
                builder.AddAttribute(19, "class", "btn btn-outline-secondary");
                builder.AddAttribute(20, "title", "Rotate left");
                builder.AddAttribute(21, "disabled", _isRefreshing);
                builder.AddAttribute(22, "onclick", OnClick(RotateDirectionLeftAsync));
                builder.AddMarkupContent(23, "<i class=\"far fa-fw fa-rotate-left\"></i>");
                builder.CloseElement();

                builder.OpenElement(24, "button");
                builder.AddAttribute(25, "type", "button");
                builder.AddAttribute(26, "class", "btn btn-outline-secondary mermaid-direction-indicator");
                // The middle button is permanently disabled and only displays the current
                // direction. The style block keeps it at full opacity.
                builder.AddAttribute(27, "disabled", true);
                builder.AddAttribute(28, "title", DirectionTooltip);
                builder.AddAttribute(29, "style", "min-width:2.5rem;");
                builder.AddContent(30, _direction);
                builder.CloseElement();

                builder.OpenElement(31, "button");
                builder.AddAttribute(32, "type", "button");
                builder.AddAttribute(33, "class", "btn btn-outline-secondary");
                builder.AddAttribute(34, "title", "Rotate right");
                builder.AddAttribute(35, "disabled", _isRefreshing);
                builder.AddAttribute(36, "onclick", OnClick(RotateDirectionRightAsync));
                builder.AddMarkupContent(37, "<i class=\"far fa-fw fa-rotate-right\"></i>");
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.OpenElement(38, "label");
            // The checkbox is hidden, and clicking the styled label toggles it, which fires
            // onchange and so ToggleLabelsAsync.
            builder.AddAttribute(39, "class", "btn btn-sm btn-outline-secondary mr-1 mb-0 " + (_showLabels ? "active" : ""));
            builder.AddAttribute(40, "title", "Show edge labels");
            builder.OpenElement(41, "input");
            builder.AddAttribute(42, "type", "checkbox");
            builder.AddAttribute(43, "class", "d-none");
            builder.AddAttribute(44, "checked", _showLabels);
            builder.AddAttribute(45, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ToggleLabelsAsync));
            builder.CloseElement();
            builder.AddMarkupContent(46, "<i class=\"far fa-fw fa-tags\"></i> Labels");
            builder.CloseElement();

            builder.CloseRegion();
        }

        private void RenderTraversalControls(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);

            // Max depth toggle
            builder.OpenElement(0, "label");
            // Clicking the label flips the hidden checkbox, whose change runs
            // ToggleShowAllRelationsAsync.
            builder.AddAttribute(1, "class", "btn btn-sm mr-1 mb-0 mapify-toggle-btn " + (_showAllRelations ? "mapify-toggle-btn-active" : "mapify-toggle-btn-enabled"));
            builder.AddAttribute(2, "title", "Set traversal depth to maximum (9). Results may still be constrained by the relation limit or backend traversal rules.");
            builder.OpenElement(3, "input");
            builder.AddAttribute(4, "type", "checkbox");
            builder.AddAttribute(5, "class", "d-none");
            builder.AddAttribute(6, "checked", _showAllRelations);
            builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ToggleShowAllRelationsAsync));
            builder.CloseElement();
            builder.AddMarkupContent(8, "<i class=\"far fa-fw fa-infinity\"></i> Max depth");
            builder.CloseElement();

            // Depth stepper
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "input-group input-group-sm mr-2");
            builder.AddAttribute(11, "style", "width: 7.5rem;");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "input-group-prepend");
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "type", "button");
            builder.AddAttribute(16, "class", "btn btn-outline-secondary mermaid-stepper-arrow");
            builder.AddAttribute(17, "title", "Decrease traversal depth");
            builder.AddAttribute(18, "onclick", OnClick(() => AdjustDepthAsync(-1)));
            // The decrease button is disabled at depth 1 and the increase button at 9, so the
            // steppers cannot leave the range.
            builder.AddAttribute(19, "disabled", _depth <= MinDepth);
            builder.AddMarkupContent(20, "&lt;");
            builder.CloseElement();
            builder.AddMarkupContent(21, "<span class=\"input-group-text\" title=\"Traversal depth — how many hops from the focal entity (1–9). Higher values discover more distant relations but do not guarantee a complete graph.\"><i class=\"far fa-diagram-nested\"></i></span>");
            builder.CloseElement();

            // Assigns the parsed value and then applies the same clamp and debounce as a typed
            // change.
            Func<int, Task> setDepth = async value =>
            {
                _depth = value;
                await OnDepthBindChangedAsync();
            };
            builder.OpenElement(22, "input");
            builder.AddAttribute(23, "type", "number");
            builder.AddAttribute(24, "class", "form-control text-center modal-stepper-input");
            builder.AddAttribute(25, "min", MinDepth);
            builder.AddAttribute(26, "max", MaxDepth);
            builder.AddAttribute(27, "title", "Traversal depth — hops from focal entity (1–9)");
            builder.AddAttribute(28, "value", BindConverter.FormatValue(_depth, CultureInfo.InvariantCulture));
            // The binder parses the input with the invariant culture, the same culture used to
            // format the value above, and passes it to setDepth.
            builder.AddAttribute(29, "onchange", EventCallback.Factory.CreateBinder(this, setDepth, _depth, CultureInfo.InvariantCulture));
            // Tells the renderer that this onchange updates the value attribute, so the displayed
            // number stays in step with _depth after clamping.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "input-group-append");
            builder.OpenElement(32, "button");
            builder.AddAttribute(33, "type", "button");
            builder.AddAttribute(34, "class", "btn btn-outline-secondary mermaid-stepper-arrow");
            builder.AddAttribute(35, "title", "Increase traversal depth");
            builder.AddAttribute(36, "onclick", OnClick(() => AdjustDepthAsync(1)));
            builder.AddAttribute(37, "disabled", _depth >= MaxDepth);
            builder.AddMarkupContent(38, "&gt;");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // Relation limit stepper
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "input-group input-group-sm mr-2");
            builder.AddAttribute(41, "style", "width: 13rem;");

            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "input-group-prepend");
            builder.OpenElement(44, "button");
            builder.AddAttribute(45, "type", "button");
            builder.AddAttribute(46, "class", "btn btn-outline-secondary mermaid-stepper-arrow");
            builder.AddAttribute(47, "title", $"Decrease by {RelationLimitQuickStep}");
            // The four relation-limit buttons step by ±10 or ±1 and rely on
            // AdjustRelationLimitAsync's clamp, not on a disabled state.
            builder.AddAttribute(48, "onclick", OnClick(() => AdjustRelationLimitAsync(-RelationLimitQuickStep)));
            builder.AddMarkupContent(49, "&lt;&lt;");
            builder.CloseElement();
            builder.OpenElement(50, "button");
            builder.AddAttribute(51, "type", "button");
            builder.AddAttribute(52, "class", "btn btn-outline-secondary mermaid-stepper-arrow");
            builder.AddAttribute(53, "title", "Decrease by 1");
            builder.AddAttribute(54, "onclick", OnClick(() => AdjustRelationLimitAsync(-1)));
            builder.AddMarkupContent(55, "&lt;");
            builder.CloseElement();
            builder.AddMarkupContent(56, "<span class=\"input-group-text\" title=\"Relation limit (100–500)\"><i class=\"far fa-fw fa-filter\"></i></span>");
            builder.CloseElement();

            Func<int, Task> setRelationLimit = async value =>
            {
                _relationLimit = value;
                await OnRelationLimitBindChangedAsync();
            };
            builder.OpenElement(57, "input");
            builder.AddAttribute(58, "type", "number");
            builder.AddAttribute(59, "class", "form-control text-center modal-stepper-input");
            builder.AddAttribute(60, "min", MinRelationLimit);
            builder.AddAttribute(61, "max", MaxRelationLimit);
            builder.AddAttribute(62, "title", "Relation limit (100–500)");
            builder.AddAttribute(63, "value", BindConverter.FormatValue(_relationLimit, CultureInfo.InvariantCulture));
            // Same binding pattern as the depth input: the parsed value goes through
            // setRelationLimit and is then clamped to 100–500.
            builder.AddAttribute(64, "onchange", EventCallback.Factory.CreateBinder(this, setRelationLimit, _relationLimit, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "class", "input-group-append");
            builder.OpenElement(67, "button");
            builder.AddAttribute(68, "type", "button");
            builder.AddAttribute(69, "class", "btn btn-outline-secondary mermaid-stepper-arrow");
            builder.AddAttribute(70, "title", "Increase by 1");
            builder.AddAttribute(71, "onclick", OnClick(() => AdjustRelationLimitAsync(1)));
            builder.AddMarkupContent(72, "&gt;");
            builder.CloseElement();
            builder.OpenElement(73, "button");
            builder.AddAttribute(74, "type", "button");
            builder.AddAttribute(75, "class", "btn btn-outline-secondary mermaid-stepper-arrow");
            builder.AddAttribute(76, "title", $"Increase by {RelationLimitQuickStep}");
            builder.AddAttribute(77, "onclick", OnClick(() => AdjustRelationLimitAsync(RelationLimitQuickStep)));
            builder.AddMarkupContent(78, "&gt;&gt;");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            builder.CloseRegion();
        }

        private void RenderViewActions(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);

            // Zoom
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "btn-group btn-group-sm mr-2");
            builder.AddAttribute(2, "role", "group");
            builder.AddAttribute(3, "aria-label", "Zoom");
            builder.OpenElement(4, "button");
            builder.AddAttribute(5, "type", "button");
            builder.AddAttribute(6, "class", "btn btn-outline-secondary");
            builder.AddAttribute(7, "title", "Zoom out");
            // The buttons step through ZoomSteps; the middle one shows the current percent and
            // resets zoom and pan.
            builder.AddAttribute(8, "onclick", OnClick(ZoomOutAsync));
            builder.AddMarkupContent(9, "<i class=\"far fa-fw fa-magnifying-glass-minus\"></i>");
            builder.CloseElement();
            builder.OpenElement(10, "button");
            builder.AddAttribute(11, "type", "button");
            builder.AddAttribute(12, "class", "btn btn-outline-secondary");
            builder.AddAttribute(13, "title", "Reset zoom");
            builder.AddAttribute(14, "onclick", OnClick(ZoomResetAsync));
            builder.AddAttribute(15, "style", "min-width:3.2rem; font-variant-numeric:tabular-nums;");
            builder.AddContent(16, _zoomPercent);
            builder.AddMarkupContent(17, "%");
            builder.CloseElement();
            builder.OpenElement(18, "button");
            builder.AddAttribute(19, "type", "button");
            builder.AddAttribute(20, "class", "btn btn-outline-secondary");
            builder.AddAttribute(21, "title", "Zoom in");
            builder.AddAttribute(22, "onclick", OnClick(ZoomInAsync));
            builder.AddMarkupContent(23, "<i class=\"far fa-fw fa-magnifying-glass-plus\"></i>");
            builder.CloseElement();
            builder.CloseElement();

            // Refresh
            builder.OpenElement(24, "button");
            builder.AddAttribute(25, "type", "button");
            builder.AddAttribute(26, "class", "btn btn-sm btn-outline-secondary mr-1");
            builder.AddAttribute(27, "title", "Refresh");
            builder.AddAttribute(28, "onclick", OnClick(RefreshAsync));
            // Disabled while any re-render or refresh runs. The icon spins for the same period.
            builder.AddAttribute(29, "disabled", _isRefreshing);
            builder.OpenElement(30, "i");
            builder.AddAttribute(31, "class", "far fa-fw fa-arrow-rotate-left" + (_isRefreshing ? " fa-spin" : ""));
            builder.CloseElement();
            builder.CloseElement();

            // Print
            builder.OpenElement(32, "button");
            builder.AddAttribute(33, "type", "button");
            builder.AddAttribute(34, "class", "btn btn-sm btn-outline-secondary mr-1 printbtn");
            builder.AddAttribute(35, "title", "Print");
            // Calls PrintAsync, which does nothing until the JS module is loaded.
            builder.AddAttribute(36, "onclick", OnClick(PrintAsync));
            builder.AddMarkupContent(37, "<i class=\"far fa-fw fa-print\"></i>");
            builder.CloseElement();

            // Copy source
            builder.OpenElement(38, "button");
            builder.AddAttribute(39, "type", "button");
            builder.AddAttribute(40, "class", "btn btn-sm btn-outline-secondary mr-1");
            builder.AddAttribute(41, "title", "Copy Mermaid source");
            builder.AddAttribute(42, "onclick", OnClick(CopySourceAsync));
            builder.AddMarkupContent(43, "<i class=\"far fa-fw fa-copy\"></i>");
            // Shown for the two seconds CopySourceAsync waits after a successful copy.
            if (_copyFeedback)
            {
                builder.AddMarkupContent(44, "<span class=\"ml-1 small\">Copied!</span>");
            }
            builder.CloseElement();

            // Download
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "btn-group btn-group-sm mr-1");
            // The toggle is static markup using Bootstrap's data-toggle attribute, so opening the
            // menu is handled by Bootstrap's script. The menu items themselves are Blazor buttons.
            builder.AddMarkupContent(47, "<button type=\"button\" class=\"btn btn-outline-secondary dropdown-toggle\" data-toggle=\"dropdown\" aria-haspopup=\"true\" aria-expanded=\"false\" title=\"Download as image\"><i class=\"far fa-fw fa-download\"></i></button>");
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "dropdown-menu dropdown-menu-right");

            builder.OpenElement(50, "button");
            builder.AddAttribute(51, "class", "dropdown-item");
            builder.AddAttribute(52, "type", "button");
            // The format string is passed through to the JS exporter unchanged. SVG, PNG and JPG
            // are the only choices offered.
            builder.AddAttribute(53, "onclick", OnClick(() => DownloadAsync("svg")));
            builder.AddMarkupContent(54, "<i class=\"far fa-fw fa-file-code mr-1\"></i> SVG");
            builder.CloseElement();

            builder.OpenElement(55, "button");
            builder.AddAttribute(56, "class", "dropdown-item");
            builder.AddAttribute(57, "type", "button");
            builder.AddAttribute(58, "onclick", OnClick(() => DownloadAsync("png")));
            builder.AddMarkupContent(59, "<i class=\"far fa-fw fa-file-image mr-1\"></i> PNG");
            builder.CloseElement();

            builder.OpenElement(60, "button");
            builder.AddAttribute(61, "class", "dropdown-item");
            builder.AddAttribute(62, "type", "button");
            builder.AddAttribute(63, "onclick", OnClick(() => DownloadAsync("jpg")));
            builder.AddMarkupContent(64, "<i class=\"far fa-fw fa-file-image mr-1\"></i> JPG");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.CloseRegion();
        }

        private void RenderLimitWarning(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            // Shown only for entity-mode results that hit the limit and have no error.
            if (_isRelationLimitReached && !_isInjectedGraphMode && string.IsNullOrWhiteSpace(_errorMessage))
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "alert alert-warning mx-3 mt-2 mb-0 py-2");
                builder.AddAttribute(2, "role", "alert");
                builder.AddMarkupContent(3, "<i class=\"far fa-fw fa-triangle-exclamation\"></i> ");
                builder.AddContent(4, RelationLimitWarningText);
                builder.CloseElement();
            }
            builder.CloseRegion();
        }

        private void RenderBody(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal-body");
            builder.AddAttribute(2, "style", "overflow-y:auto; max-height:calc(100vh - 200px); position:relative;");

            // The container exists only while no error is set. Clearing the error and rendering
            // before a JS call is what brings it back for the JS side to draw into.
            if (string.IsNullOrWhiteSpace(_errorMessage))
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "id", _containerId);
                builder.AddAttribute(5, "class", "mermaid-diagram-container");
                builder.AddAttribute(6, "style", "width:100%; min-height:400px; overflow:auto;");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "alert alert-danger mb-0");
                builder.AddAttribute(9, "role", "alert");
                builder.AddMarkupContent(10, "<i class=\"far fa-fw fa-triangle-exclamation\"></i> ");
                builder.AddContent(11, _errorMessage);
                builder.CloseElement();
            }

            // The overlay is absolutely positioned over the body, whose inline style sets
            // position:relative, so it covers the diagram area.
            if (_isLoading)
            {
                builder.AddMarkupContent(12, "<div class=\"mermaid-loading-overlay\"><div class=\"text-center text-muted\"><i class=\"far fa-spinner fa-spin fa-2x\"></i><div class=\"mt-2\">Loading diagram...</div></div></div>");
            }

            // The Cancel button only hides this overlay through CancelDownload; see that method.
            if (_isDownloading)
            {
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "mermaid-download-overlay");
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "text-center");
                builder.AddMarkupContent(17, "<i class=\"far fa-spinner fa-spin fa-2x mb-2\"></i>");
                builder.AddMarkupContent(18, "<div class=\"mb-2\">Generating image…</div>");
                builder.OpenElement(19, "button");
                builder.AddAttribute(20, "type", "button");
                builder.AddAttribute(21, "class", "btn btn-sm btn-outline-secondary");
                builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDownload));
                builder.AddMarkupContent(23, "Cancel");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderFooter(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal-footer justify-content-between align-items-center");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "diagram-license-caption mr-2");
            builder.AddMarkupContent(4, "<small><i class=\"far fa-fw fa-circle-info\" aria-hidden=\"true\"></i> Rendered with Mermaid. Font Awesome icons are used under applicable license terms.</small>");
            // Appears only in source mode when the text contains fa: or img:/api/icons/ icon
            // tokens.
            if (HasExtendedIconTokens)
            {
                builder.AddMarkupContent(5, "<br>");
                builder.AddMarkupContent(6, "<small><i class=\"far fa-fw fa-circle-info\" aria-hidden=\"true\"></i> Icons shown in this diagram are enhanced by Gallerel and are not included in exported or copied Mermaid markup.</small>");
            }
            builder.CloseElement();

            builder.OpenElement(7, "button");
            builder.AddAttribute(8, "type", "button");
            builder.AddAttribute(9, "class", "btn btn-primary");
            // Same close path as the header's close icon and the Escape key.
            builder.AddAttribute(10, "onclick", OnClick(CloseAsync));
            builder.AddMarkupContent(11, "<i class=\"far fa-fw fa-times\"></i> Close");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Emitted on every render. The modal and backdrop z-indexes place them above the rest of
        /// the page. The fullscreen rules polyfill modal-fullscreen for Bootstrap 4, and the print
        /// rules apply only while the body carries the mermaid-printing class, hiding everything
        /// but the modal's diagram.
        /// </summary>
        private const string ModalStyles = @"<style>
    .mermaid-modal-active {
        z-index: 11040;
    }

    .mermaid-modal-backdrop {
        z-index: 11030;
    }

    /* Bootstrap 4 does not have modal-fullscreen; polyfill it */
    .modal-dialog.modal-fullscreen {
        max-width: 100%;
        width: 100vw;
        height: 100vh;
        margin: 0;
        padding: 0;
    }
    .modal-dialog.modal-fullscreen .modal-content {
        height: 100vh;
        border: 0;
        border-radius: 0;
    }
    .modal-dialog.modal-fullscreen .modal-body {
        overflow-y: auto;
    }
    .modal-dialog.modal-fullscreen .mermaid-diagram-container {
        min-height: calc(100vh - 200px) !important;
    }

    .mermaid-diagram-container {
        cursor: grab;
    }

    .mermaid-modal-active .modal-toolbar {
        overflow: visible;
        position: relative;
        z-index: 20;
    }

    .mermaid-modal-active .modal-toolbar-inner {
        width: 100%;
        overflow: visible;
        flex-wrap: wrap;
        row-gap: 0.35rem;
        column-gap: 0.35rem;
        align-items: center;
    }

    .mermaid-modal-active .modal-toolbar-inner > * {
        margin-right: 0 !important;
        margin-bottom: 0 !important;
    }

    .mermaid-modal-active .modal-toolbar .input-group {
        flex: 0 0 auto;
    }

    @media (max-width: 992px) {
        .mermaid-modal-active .modal-toolbar {
            padding-top: 0.5rem !important;
            padding-bottom: 0.5rem !important;
        }

        .mermaid-modal-active .modal-toolbar .input-group {
            width: auto !important;
            min-width: 8rem;
        }
    }

    @media (max-width: 768px) {
        .mermaid-modal-active .modal-toolbar .input-group {
            min-width: 100%;
        }
    }

    .mermaid-modal-active .modal-toolbar .btn-group.show {
        z-index: 30;
    }

    .mermaid-modal-active .modal-toolbar .dropdown-menu {
        z-index: 40;
    }

    .diagram-license-caption {
        font-size: 0.72rem;
        color: #adb5bd;
        opacity: 0.65;
        line-height: 1.15;
    }

    /* Keep toolbar controls in a consistent light-grey visual baseline. */
    .modal-toolbar .btn.btn-outline-secondary,
    .modal-toolbar label.btn.btn-outline-secondary,
    .modal-toolbar .input-group-text {
        background-color: #e9ecef;
        border-color: #ced4da;
        color: #495057;
    }

    .modal-toolbar .btn.btn-outline-secondary:hover,
    .modal-toolbar label.btn.btn-outline-secondary:hover {
        background-color: #dde2e6;
        border-color: #c4cbd1;
        color: #343a40;
    }

    .modal-toolbar .btn.btn-outline-secondary:focus,
    .modal-toolbar label.btn.btn-outline-secondary:focus {
        box-shadow: none;
    }

    .modal-toolbar .mermaid-direction-indicator[disabled] {
        opacity: 1;
    }

    /* Step arrow controls: de-emphasize fill and let text afford clickability. */
    .modal-toolbar .btn.mermaid-stepper-arrow {
        background-color: #f8f9fa;
        color: #6c757d;
    }

    .modal-toolbar .btn.mermaid-stepper-arrow:hover {
        background-color: #f1f3f5;
        color: #495057;
    }

    .modal-toolbar .btn.mermaid-stepper-arrow:disabled {
        background-color: #f8f9fa;
        color: #adb5bd;
        border-color: #ced4da;
        opacity: 1;
    }

    .mermaid-diagram-btn {
        border-color: #ced4da;
        color: #495057;
    }

    .mermaid-diagram-btn-enabled {
        background-color: #e9ecef;
    }

    .mermaid-diagram-btn-active {
        background-color: #adb5bd;
        color: #212529;
    }

    .mermaid-diagram-btn-disabled,
    .mermaid-diagram-btn:disabled {
        background-color: #ffffff;
        color: #6c757d;
        opacity: 1;
    }

    .mapify-toggle-btn {
        border-color: #ced4da;
        color: #495057;
    }

    .mapify-toggle-btn-enabled {
        background-color: #e9ecef;
    }

    .mapify-toggle-btn-active {
        background-color: #adb5bd;
        color: #212529;
    }

    .modal-stepper-input {
        font-variant-numeric: tabular-nums;
    }

    /* Hide native number input spinners */
    .modal-stepper-input::-webkit-outer-spin-button,
    .modal-stepper-input::-webkit-inner-spin-button {
        -webkit-appearance: none;
        margin: 0;
    }

    .modal-stepper-input[type=number] {
        -moz-appearance: textfield;
    }
    .mermaid-diagram-container > svg {
        transform-origin: 0 0;
        transition: transform 0.15s ease;
    }

    /* Download-in-progress overlay */
    .mermaid-loading-overlay,
    .mermaid-download-overlay {
        position: absolute;
        inset: 0;
        background: rgba(255, 255, 255, 0.85);
        display: flex;
        align-items: center;
        justify-content: center;
        z-index: 10;
    }

    /* Ensure Font Awesome icon SVGs inside Mermaid nodes inherit the node text colour.
       Targets both FA's own inline SVG class and any nested SVG/path inside foreignObject. */
    .mermaid-diagram-container .node foreignObject svg,
    .mermaid-diagram-container .node foreignObject svg path {
        fill: currentColor !important;
    }

    /*
     * Print: show only the Mermaid modal content.
     * Uses the same visibility:hidden/visible technique as MapifyModal.
     */
    @media print {
        body.mermaid-printing * {
            visibility: hidden !important;
        }
        body.mermaid-printing .mermaid-modal-active,
        body.mermaid-printing .mermaid-modal-active * {
            visibility: visible !important;
        }
        body.mermaid-printing .modal-backdrop {
            display: none !important;
        }
        body.mermaid-printing .mermaid-modal-active {
            position: absolute !important;
            left: 0 !important;
            top: 0 !important;
            width: 100% !important;
            overflow: visible !important;
        }
        body.mermaid-printing .mermaid-modal-active .modal-dialog {
            max-width: 100% !important;
            margin: 0 !important;
        }
        body.mermaid-printing .mermaid-modal-active .modal-content {
            border: none !important;
            box-shadow: none !important;
        }
        body.mermaid-printing .mermaid-modal-active .modal-toolbar,
        body.mermaid-printing .mermaid-modal-active .modal-footer,
        body.mermaid-printing .mermaid-modal-active .diagram-license-caption,
        body.mermaid-printing .mermaid-modal-active .bg-light,
        body.mermaid-printing .mermaid-modal-active .btn-outline-secondary,
        body.mermaid-printing .mermaid-modal-active .close {
            display: none !important;
        }
    }
</style>";

        /// <summary>
        /// Shape of the object the JS render functions return. A non-blank ErrorMessage marks
        /// failure. The other members are read only on success, and NodeCount and IsLimitReached
        /// default to 0 and false when absent.
        /// </summary>
        private sealed class MermaidDiagramResult
        {
            public string Name { get; set; }
            public string Description { get; set; }
            public string WebSite { get; set; }
            public string ParentSetName { get; set; }
            public int? ParentSetId { get; set; }
            /// <summary>
            /// Keys are diagram type names as in DiagramTypes. Types missing from the map count as
            /// enabled.
            /// </summary>
            public Dictionary<string, DiagramFitnessEntry> DiagramFitness { get; set; }
            public int NodeCount { get; set; }
            public bool IsLimitReached { get; set; }
            public string ErrorMessage { get; set; }
        }
    }
}
