/*
 * Shows a modal that draws a relation graph, either for a stored entity looked up by type and id
 * or for graph JSON that a caller hands in. Drawing, printing and image export are left to a
 * JavaScript module that is imported lazily. After the first render, a .NET reference is
 * registered with that module so script can open the dialog. Both open paths reset the view state,
 * render the empty svg, ask the module to draw into it and fold the returned summary into the
 * title, details, icon and warnings. Depth and limit changes pass through a 300 ms debounce before
 * RefreshAsync redraws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace Gallerel.WebClientCore.Components;

/// <summary>
/// The svg id, the imported module and the .NET reference are shared by every method. The module
/// must exist before any JS call, so each opening path imports it with ??= in case the first-render
/// import has not run yet.
/// </summary>
public class MapifyModal : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Depth is kept between 1 and 9 by the clamps in this class. DefaultDepth also serves as the
    /// threshold above which the "Show all relations" toggle counts as on.
    /// </summary>
    private const int MinDepth = 1;
    private const int MaxDepth = 9;
    private const int DefaultDepth = 1;
    private const int DefaultRelationLimit = 100;
    /// <summary>
    /// MinRelationLimit equals DefaultRelationLimit, so the default is also the lowest value the
    /// toolbar can reach. OpenAsync only rejects non-positive limits, so a caller can pass 1000 and
    /// keep it until the first toolbar change clamps it to 500.
    /// </summary>
    private const int MinRelationLimit = 100;
    private const int MaxRelationLimit = 500;
    /// <summary>
    /// Step used by the double-arrow buttons; the single-arrow buttons move by 1.
    /// </summary>
    private const int RelationLimitQuickStep = 10;
    /// <summary>
    /// Fallback icon for entity types that have no entry in EntityTypeIcons.
    /// </summary>
    private const string DefaultEntityTypeIconClass = "far fa-fw fa-chart-network";

    [Inject]
    private IJSRuntime JS { get; set; } = default!;

    [Inject]
    private ILogger<MapifyModal> Logger { get; set; } = default!;

    [Parameter]
    public int EntityId { get; set; }

    [Parameter]
    public string EntityType { get; set; } = string.Empty;

    /// <summary>
    /// Current traversal depth sent to the JS module. Open and toolbar paths clamp it into
    /// MinDepth..MaxDepth, and injected mode fixes it at 1.
    /// </summary>
    private int _depth = DefaultDepth;
    private int _relationLimit = DefaultRelationLimit;
    private bool _isVisible;
    private bool _isFullScreen;
    private bool _isLoading;
    private string _modalTitle = string.Empty;
    /// <summary>
    /// Entity type whose icon and display name are shown. It starts as the requested type but is
    /// replaced by FocusedEntityType from each graph result, unlike _originalEntityType, which is
    /// kept for refreshes.
    /// </summary>
    private string _currentFocusEntityType = string.Empty;
    private string _originalEntityType = string.Empty;
    /// <summary>
    /// Raw integer icon source from the graph result, compared against EntityCustomIconSource
    /// values. Null means the entity-type icon is used.
    /// </summary>
    private System.Nullable<int> _focusedIconSource;
    private string _focusedIconReference = string.Empty;
    private string _entityDescription = string.Empty;
    private string _entityWebSite = string.Empty;
    private bool _showLabels;
    private bool _showDeleted;
    private bool _showAllRelations;
    private bool _isRefreshing;
    private bool _isDownloading;
    private string _errorMessage = string.Empty;
    /// <summary>
    /// Set only from a successful result and shown as a warning strip in entity mode. Every error
    /// path clears it.
    /// </summary>
    private bool _isRelationLimitReached;
    private int _lastReturnedNodeCount;

    /// <summary>
    /// Entity the dialog was opened for; RefreshAsync reopens this pair. Injected mode sets it to 0
    /// with an empty type.
    /// </summary>
    private int _originalEntityId;
    private string _parentSetName = string.Empty;
    private System.Nullable<int> _parentSetId;
    /// <summary>
    /// Per-instance id built from a GUID in "N" format (32 hex digits), so several modals on one
    /// page give the JS module distinct svg targets.
    /// </summary>
    private string _svgId = $"mapify-svg-{Guid.NewGuid():N}";
    /// <summary>
    /// Graph JSON kept so RefreshAsync can redraw an injected graph without the caller supplying it
    /// again.
    /// </summary>
    private string _injectedGraphJson = string.Empty;
    private bool _isInjectedGraphMode;
    private IJSObjectReference? _jsModule;
    /// <summary>
    /// Debounce token for toolbar changes. Each new change cancels the previous one, so only the
    /// last change within 300 ms triggers a refresh.
    /// </summary>
    private CancellationTokenSource? _refreshDebounceCts;

    private ElementReference _d3Container;
    /// <summary>
    /// Handed to the JS module so script can call OpenFromJs and OpenWithGraphFromJs; disposed in
    /// DisposeAsync.
    /// </summary>
    private DotNetObjectReference<MapifyModal>? _dotNetRef;

    /// <summary>
    /// Maps entity type names to header icon classes. Lookups ignore case, so keys that differ only
    /// in case, such as the two endpoint spellings, land on one entry. Indexer initializers
    /// overwrite rather than throw, so the later assignment wins.
    /// </summary>
    private static readonly Dictionary<string, string> EntityTypeIcons = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Integration"] = "far fa-fw fa-puzzle-piece",
        ["Service"] = "far fa-fw fa-gear",
        ["System"] = "far fa-fw fa-cube",
        ["Contract"] = "far fa-fw fa-handshake",
        ["TransportContract"] = "far fa-fw fa-handshake",
        ["MessageType"] = "far fa-fw fa-file",
        ["EndPoint"] = "far fa-fw fa-sign-in-alt",
        ["Endpoint"] = "far fa-fw fa-sign-in-alt",
        ["BPM"] = "far fa-fw fa-arrow-progress",
        ["Domain"] = "far fa-fw fa-users-between-lines",
        ["Resource"] = "far fa-fw fa-lightbulb-on",
        ["MonitorAgent"] = "far fa-fw fa-monitor-heart-rate",
        ["MonitorApplication"] = "far fa-fw fa-box-open",
        ["MonitorCategory"] = "far fa-fw fa-folder",
        ["MonitorResource"] = "far fa-fw fa-lightbulb-on",
        ["MonitorCustomMetadata"] = "far fa-fw fa-tags",
        ["AlarmPlugin"] = "far fa-fw fa-plug-circle-bolt",
        ["MonitorAccessManagement"] = "far fa-fw fa-desktop",
        ["MonitorStylesheet"] = "far fa-fw fa-file-lines",
        ["LogSearchField"] = "far fa-fw fa-search-location",
        ["LogSearchFieldExpression"] = "far fa-fw fa-search",
        ["LogMessageType"] = "far fa-fw fa-file",
        ["LogEndpoint"] = "far fa-fw fa-sign-in-alt",
        ["LogTransportContract"] = "far fa-fw fa-handshake",
        ["LogAccessManagement"] = "far fa-fw fa-search",
        ["LogStylesheet"] = "far fa-fw fa-file-lines",
        ["LogRole"] = "far fa-fw fa-user-shield",
        ["LogAgent"] = "far fa-fw fa-archive",
        ["LogStatusCode"] = "far fa-fw fa-flag",
        ["LogEventDetail"] = "far fa-fw fa-list-alt",
        ["C4Diagram"] = "far fa-fw fa-chart-diagram",
        ["C4DiagramSet"] = "far fa-fw fa-diagram-nested",
        ["UserNotification"] = "far fa-fw fa-bell",
        ["DisplayFieldConfiguration"] = "far fa-fw fa-table-columns",
        ["DisplayField"] = "far fa-fw fa-columns",
        ["TimeIntervalConfiguration"] = "far fa-fw fa-clock",
        ["Alarm"] = "far fa-fw fa-triangle-exclamation",
        ["Role"] = "far fa-fw fa-user-shield",
        ["Article"] = "far fa-fw fa-newspaper",
        ["Tag"] = "far fa-fw fa-tag",
        ["TimeInterval"] = "far fa-fw fa-stopwatch",
        ["ComponentType"] = "far fa-fw fa-diagram-nested",
        ["C4ComponentType"] = "far fa-fw fa-diagram-nested"
    };

    /// <summary>
    /// Readable names for the title. Types not listed fall back to their raw name in
    /// EntityTypeDisplayName: for example, "Service" shows as "Service" and "MonitorAgent" as
    /// "Monitoring Agent".
    /// </summary>
    private static readonly Dictionary<string, string> EntityTypeDisplayNames = new(StringComparer.OrdinalIgnoreCase)
    {
        ["TransportContract"] = "Transport Contract",
        ["MessageType"] = "Message Type",
        ["EndPoint"] = "Endpoint",
        ["MonitorAgent"] = "Monitoring Agent",
        ["MonitorApplication"] = "Application",
        ["MonitorCategory"] = "Category",
        ["MonitorResource"] = "Resource",
        ["MonitorCustomMetadata"] = "Custom Metadata",
        ["AlarmPlugin"] = "Alarm Plugin",
        ["MonitorAccessManagement"] = "Monitor View",
        ["MonitorStylesheet"] = "Stylesheet",
        ["LogSearchField"] = "Search Field",
        ["LogSearchFieldExpression"] = "Search Field Expression",
        ["LogMessageType"] = "Message Type",
        ["LogEndpoint"] = "Endpoint",
        ["LogTransportContract"] = "Transport Contract",
        ["LogAccessManagement"] = "Log View",
        ["LogStylesheet"] = "Stylesheet",
        ["LogAgent"] = "Log Agent",
        ["LogStatusCode"] = "Log Status Code",
        ["LogEventDetail"] = "Event Detail",
        ["C4DiagramSet"] = "C4 Diagram Set",
        ["UserNotification"] = "User Notification",
        ["DisplayFieldConfiguration"] = "Display Field Configuration",
        ["DisplayField"] = "Display Field",
        ["TimeIntervalConfiguration"] = "Time Interval Configuration",
        ["LogRole"] = "Log Role",
        ["Article"] = "Article",
        ["Role"] = "Role",
        ["Alarm"] = "Alarm",
        ["TimeInterval"] = "Time Interval",
        ["Tag"] = "Tag",
        ["ComponentType"] = "Component Type",
        ["C4ComponentType"] = "Component Type"
    };

    /// <summary>
    /// Style block emitted on every render. The z-index values keep the backdrop directly below the
    /// dialog, and the fullscreen rules size the graph container to the viewport height minus
    /// 200px. The print rules apply only while the body carries the mapify-printing class, leaving
    /// just the title and diagram visible.
    /// </summary>
    private const string MapifyStyles = @"<style>
    .mapify-modal-active {
        z-index: 11020;
    }

    .mapify-modal-backdrop {
        z-index: 11010;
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
    .modal-dialog.modal-fullscreen .mapify-d3-container {
        height: calc(100vh - 200px) !important;
    }

    /* Loading / download overlays */
    .mapify-loading-overlay,
    .mapify-download-overlay {
        position: absolute;
        inset: 0;
        background: rgba(255, 255, 255, 0.85);
        display: flex;
        align-items: center;
        justify-content: center;
        z-index: 10;
    }

    .mapify-modal-active .modal-toolbar {
        overflow: visible;
        position: relative;
        z-index: 20;
    }

    .mapify-modal-active .modal-toolbar-inner {
        width: 100%;
        overflow: visible;
        flex-wrap: wrap;
        row-gap: 0.35rem;
        column-gap: 0.35rem;
        align-items: center;
    }

    .mapify-modal-active .modal-toolbar .btn-group.show {
        z-index: 30;
    }

    .mapify-modal-active .modal-toolbar .dropdown-menu {
        z-index: 40;
    }

    .mapify-modal-active .modal-toolbar-inner > * {
        margin-right: 0 !important;
        margin-bottom: 0 !important;
    }

    .mapify-modal-active .modal-toolbar .input-group {
        flex: 0 0 auto;
    }

    @media (max-width: 992px) {
        .mapify-modal-active .modal-toolbar {
            padding-top: 0.5rem !important;
            padding-bottom: 0.5rem !important;
        }

        .mapify-modal-active .modal-toolbar .input-group {
            width: auto !important;
            min-width: 8rem;
        }
    }

    @media (max-width: 768px) {
        .mapify-modal-active .modal-toolbar .input-group {
            min-width: 100%;
        }
    }

    .modal-stepper-input {
        font-variant-numeric: tabular-nums;
    }

    .diagram-license-caption {
        font-size: 0.72rem;
        color: #adb5bd;
        opacity: 0.65;
        line-height: 1.15;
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

    .mapify-toggle-btn:disabled {
        background-color: #ffffff;
        color: #6c757d;
        opacity: 1;
    }

    /*
     * Print: show only the Mapify modal content.
     * The modal is nested deep inside the DOM (#wrapper > #content-wrapper > ...),
     * NOT a direct child of the body element. Using visibility:hidden/visible lets us
     * hide all page chrome while making the modal (position:fixed) and its children visible.
     * This works because visibility:visible on a child overrides visibility:hidden on an ancestor.
     */
    @media print {
        body.mapify-printing {
            min-width: 0 !important;
            width: auto !important;
            margin: 0 !important;
            padding: 0 !important;
        }
        body.mapify-printing * {
            visibility: hidden !important;
        }
        body.mapify-printing .mapify-modal-active,
        body.mapify-printing .mapify-modal-active * {
            visibility: visible !important;
        }
        body.mapify-printing .modal-backdrop {
            display: none !important;
        }
        body.mapify-printing .mapify-modal-active {
            position: fixed !important;
            inset: 0 !important;
            overflow: hidden !important;
            margin: 0 !important;
            padding: 0 !important;
            z-index: 999999 !important;
        }
        body.mapify-printing .mapify-modal-active .modal-dialog {
            max-width: 100% !important;
            width: 100% !important;
            height: 100% !important;
            margin: 0 !important;
            padding: 0 !important;
        }
        body.mapify-printing .mapify-modal-active .modal-content {
            border: none !important;
            box-shadow: none !important;
            border-radius: 0 !important;
            width: 100% !important;
            height: 100% !important;
            display: flex !important;
            flex-direction: column !important;
            overflow: hidden !important;
        }
        body.mapify-printing .mapify-modal-active .modal-toolbar,
        body.mapify-printing .mapify-modal-active .modal-footer,
        body.mapify-printing .mapify-modal-active .diagram-license-caption,
        body.mapify-printing .mapify-modal-active .bg-light,
        body.mapify-printing .mapify-modal-active .btn-outline-secondary,
        body.mapify-printing .mapify-modal-active .close,
        body.mapify-printing .mapify-modal-active .mapify-loading-overlay,
        body.mapify-printing .mapify-modal-active .mapify-download-overlay {
            display: none !important;
        }
        body.mapify-printing .mapify-modal-active .modal-header {
            flex: 0 0 auto !important;
        }
        body.mapify-printing .mapify-modal-active .modal-body {
            flex: 1 1 0% !important;
            min-height: 0 !important;
            padding: 0 !important;
            overflow: hidden !important;
        }
        body.mapify-printing .mapify-d3-container {
            width: 100% !important;
            height: 100% !important;
            min-height: 0 !important;
        }
        body.mapify-printing .mapify-d3-container svg {
            display: block !important;
            width: 100% !important;
            height: 100% !important;
        }
    }

    /* Context menu styling for node right-click */
    .mapify-ctx-menu {
        font-size: 0.9rem;
        min-width: 10rem;
        padding: 0.25rem 0;
        box-shadow: 0 2px 8px rgba(0,0,0,0.18);
        border-radius: 0.25rem;
        background: #fff;
        border: 1px solid rgba(0,0,0,0.15);
    }
    .mapify-ctx-menu .dropdown-item {
        padding: 0.35rem 1rem;
        cursor: pointer;
    }
    .mapify-ctx-menu .dropdown-item:hover {
        background-color: #f8f9fa;
    }

    /* Cursor hint for interactive nodes */
    .mapify-d3-container .nodes g {
        cursor: pointer;
    }

    /* Visual indicator for pinned (sticky) nodes – red stroke like Map.cshtml */
    .mapify-d3-container .nodes g.fixed circle {
        stroke: red;
        stroke-width: 2px;
    }
</style>";

    /// <summary>
    /// Header icon for the current focus type, falling back to DefaultEntityTypeIconClass.
    /// </summary>
    private string EntityTypeIconClass =>
        EntityTypeIcons.GetValueOrDefault(_currentFocusEntityType, DefaultEntityTypeIconClass);

    /// <summary>
    /// True for the three image-based icon sources when a reference is present; these are drawn as
    /// an img from FocusedCustomIconUrl.
    /// </summary>
    private bool HasFocusedCustomIcon =>
        _focusedIconSource is (int)EntityCustomIconSource.AzureIcon or (int)EntityCustomIconSource.CustomIcon or (int)EntityCustomIconSource.MermaidDiagram
        && !string.IsNullOrWhiteSpace(_focusedIconReference);

    /// <summary>
    /// Font icon chosen by the entity itself. The reference is used as the icon's class name and
    /// takes priority over the entity-type icon.
    /// </summary>
    private bool HasFocusedFontAwesomeIcon =>
        _focusedIconSource == (int)EntityCustomIconSource.FontAwesomeIcon
        && !string.IsNullOrWhiteSpace(_focusedIconReference);

    /// <summary>
    /// Query value for the icon resolve endpoint. Any other source yields an empty string, which is
    /// never rendered because HasFocusedCustomIcon is false for those sources.
    /// </summary>
    private string FocusedCustomIconSourceParam => _focusedIconSource switch
    {
        (int)EntityCustomIconSource.AzureIcon => "azure",
        (int)EntityCustomIconSource.CustomIcon => "custom",
        (int)EntityCustomIconSource.MermaidDiagram => "mermaid",
        _ => string.Empty
    };

    /// <summary>
    /// Relative URL for the image icon, with the reference escaped. For example, source CustomIcon
    /// with reference "a b.svg" becomes api/icons/resolve?source=custom&amp;reference=a%20b.svg.
    /// </summary>
    private string FocusedCustomIconUrl =>
        $"api/icons/resolve?source={FocusedCustomIconSourceParam}&reference={Uri.EscapeDataString(_focusedIconReference)}";

    private string FocusedFontAwesomeIconClass =>
        $"far fa-fw {_focusedIconReference}";

    private string EntityTypeDisplayName =>
        EntityTypeDisplayNames.GetValueOrDefault(_currentFocusEntityType, _currentFocusEntityType);

    /// <summary>
    /// Fullscreen uses the modal-fullscreen rules from MapifyStyles; otherwise the extra-large
    /// dialog width applies.
    /// </summary>
    private string ModalDialogClass => _isFullScreen ? "modal-dialog modal-fullscreen" : "modal-dialog modal-xl";

    /// <summary>
    /// The node count sentence is omitted when the result reported zero nodes. For example, limit
    /// 100 with 120 returned nodes gives "Results are cropped at the current limit (100). Showing
    /// 120 related entities. …".
    /// </summary>
    private string RelationLimitWarningText =>
        _lastReturnedNodeCount > 0
            ? $"Results are cropped at the current limit ({_relationLimit}). Showing {_lastReturnedNodeCount} related entities. Increase the limit to include more."
            : $"Results are cropped at the current limit ({_relationLimit}). Increase the limit to include more.";

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Only on the first render: import the module unless an open call already did, create the
        // .NET reference and register it so script can open the dialog.
        if (firstRender)
        {
            _jsModule ??= await JS.InvokeAsync<IJSObjectReference>("import", "./js/gallerel/mapifyModal.js");
            _dotNetRef = DotNetObjectReference.Create(this);
            await _jsModule.InvokeVoidAsync("registerMapifyBridge", _dotNetRef);
        }
    }

    /// <summary>
    /// Entry point for script; forwards to OpenAsync with the same defaults.
    /// </summary>
    [JSInvokable]
    public async Task OpenFromJs(string entityType, int entityId, string? description = null, string? webSite = null, int depth = 1, int relationLimit = 100)
    {
        await OpenAsync(entityType, entityId, description, webSite, depth, relationLimit);
    }

    /// <summary>
    /// Entry point for script that supplies graph JSON directly.
    /// </summary>
    [JSInvokable]
    public async Task OpenWithGraphFromJs(string graphJson, string title, InjectedGraphOpenRequest? options = null)
    {
        await OpenWithGraphAsync(graphJson, title, options);
    }

    /// <summary>
    /// Opens the dialog for one stored entity. It resets the view fields, shows the loading overlay
    /// with a placeholder title, then asks the module to build the graph and applies the returned
    /// summary. Cancellation and other exceptions become a message in the body instead of
    /// propagating. RefreshAsync reuses this method, so a refresh also turns off labels, deleted
    /// entities and fullscreen.
    /// </summary>
    public async Task OpenAsync(string entityType, int entityId, string? description = null, string? webSite = null, int depth = 1, int relationLimit = 100)
    {
        EntityType = entityType;
        _isInjectedGraphMode = false;
        _injectedGraphJson = string.Empty;
        _currentFocusEntityType = entityType;
        _originalEntityType = entityType;
        _originalEntityId = entityId;
        EntityId = entityId;
        // The trailing ellipsis stays until ApplyMapifyGraphResult replaces it with the entity's
        // name.
        _modalTitle = $"Mapify – {EntityTypeDisplayName} …";
        _focusedIconSource = null;
        _focusedIconReference = string.Empty;
        // Caller-supplied description and web site take precedence; the graph result fills them
        // only when they are blank.
        _entityDescription = description ?? string.Empty;
        _entityWebSite = webSite ?? string.Empty;
        // Parent set fields are cleared here so this load's result supplies them. Injected mode
        // gets them from options instead.
        _parentSetName = string.Empty;
        _parentSetId = null;
        // For example, depth 0 becomes 1 and depth 12 becomes 9.
        _depth = Math.Clamp(depth, MinDepth, MaxDepth);
        _relationLimit = relationLimit > 0 ? relationLimit : DefaultRelationLimit;
        _isVisible = true;
        _isFullScreen = false;
        _showLabels = false;
        _showDeleted = false;
        // Keeps the toggle in step with the depth: any depth above 1 shows it as on.
        _showAllRelations = _depth > DefaultDepth;
        _isRelationLimitReached = false;
        _lastReturnedNodeCount = 0;
        _errorMessage = string.Empty;
        _isLoading = true;
        StateHasChanged();

        // Gives the queued render a chance to run, putting the visible dialog and its svg element
        // into the page before the JS module looks it up by id.
        await Task.Yield();

        try
        {
            // Imported here as well in case this call comes before the first-render import.
            _jsModule ??= await JS.InvokeAsync<IJSObjectReference>("import", "./js/gallerel/mapifyModal.js");

            var result = await _jsModule.InvokeAsync<MapifyGraphResult>("initializeMapifyGraph",
                _svgId, entityType, entityId, _depth, _relationLimit);

            ApplyMapifyGraphResult(result, updateTitle: true);
        }
        catch (TaskCanceledException)
        {
            _errorMessage = "Loading the Mapify diagram was cancelled.";
            _isRelationLimitReached = false;
            _lastReturnedNodeCount = 0;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Mapify modal failed to load for {EntityType} {EntityId}", entityType, entityId);
            _errorMessage = "Unable to load the Mapify diagram right now. Please try again.";
            _isRelationLimitReached = false;
            _lastReturnedNodeCount = 0;
        }
        finally
        {
            // Runs on every path, so the overlay does not stay up after success or failure.
            _isLoading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Opens the dialog for graph JSON supplied by the caller rather than loaded by id. Options
    /// provide the type, id and details; a blank type becomes "C4Diagram", which has an icon entry.
    /// Depth and limit are set to their defaults, and their controls are hidden in this mode. The
    /// JSON is kept for RefreshAsync, and the title always comes from the title argument.
    /// </summary>
    public async Task OpenWithGraphAsync(string graphJson, string title, InjectedGraphOpenRequest? options = null)
    {
        EntityType = string.IsNullOrWhiteSpace(options?.EntityType) ? "C4Diagram" : options!.EntityType!;
        _isInjectedGraphMode = true;
        _injectedGraphJson = graphJson;
        _currentFocusEntityType = EntityType;
        // With no stored entity to reopen, RefreshAsync relies on _isInjectedGraphMode to take the
        // replay branch.
        _originalEntityType = string.Empty;
        _originalEntityId = 0;
        EntityId = options?.EntityId ?? 0;
        // For example, title "  Orders " gives "Mapify – Orders"; a blank title gives just
        // "Mapify".
        _modalTitle = string.IsNullOrWhiteSpace(title) ? "Mapify" : $"Mapify – {title.Trim()}";
        _focusedIconSource = null;
        _focusedIconReference = string.Empty;
        _entityDescription = options?.Description ?? string.Empty;
        _entityWebSite = options?.WebSite ?? string.Empty;
        _parentSetName = options?.ParentSetName ?? string.Empty;
        _parentSetId = options?.ParentSetId;
        _depth = 1;
        _relationLimit = DefaultRelationLimit;
        _isVisible = true;
        _isFullScreen = false;
        _showLabels = false;
        _showDeleted = false;
        _showAllRelations = false;
        _isRelationLimitReached = false;
        _lastReturnedNodeCount = 0;
        _errorMessage = string.Empty;
        _isLoading = true;
        StateHasChanged();

        await Task.Yield();

        try
        {
            _jsModule ??= await JS.InvokeAsync<IJSObjectReference>("import", "./js/gallerel/mapifyModal.js");

            var result = await _jsModule.InvokeAsync<MapifyGraphResult>("initializeMapifyGraphFromData",
                _svgId, graphJson, EntityType, EntityId, _depth, _relationLimit);

            // updateTitle is false so the caller's title stays.
            ApplyMapifyGraphResult(result, updateTitle: false);
        }
        catch (TaskCanceledException)
        {
            _errorMessage = "Loading the Mapify diagram was cancelled.";
            _isRelationLimitReached = false;
            _lastReturnedNodeCount = 0;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Mapify modal failed to load injected graph for {EntityType} {EntityId}", EntityType, EntityId);
            _errorMessage = "Unable to load the Mapify diagram right now. Please try again.";
            _isRelationLimitReached = false;
            _lastReturnedNodeCount = 0;
        }
        finally
        {
            _isLoading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Only flips the flag; the change takes effect through ModalDialogClass on the next render.
    /// </summary>
    private void ToggleFullScreen()
    {
        _isFullScreen = !_isFullScreen;
    }

    private async Task ToggleLabelsAsync()
    {
        // The state flips first so the button reflects it even before the module is loaded. The
        // module then shows or hides edge labels in the drawn graph.
        _showLabels = !_showLabels;

        if (_jsModule is not null)
        {
            await _jsModule.InvokeVoidAsync("toggleEdgeLabels", _svgId, _showLabels);
        }
    }

    private async Task ToggleDeletedAsync()
    {
        // Same pattern as the labels toggle, for deleted entities in the drawn graph.
        _showDeleted = !_showDeleted;

        if (_jsModule is not null)
        {
            await _jsModule.InvokeVoidAsync("toggleDeletedNodes", _svgId, _showDeleted);
        }
    }

    /// <summary>
    /// Printing is done by the module; nothing happens before it is imported.
    /// </summary>
    private async Task PrintAsync()
    {
        if (_jsModule is not null)
        {
            await _jsModule.InvokeVoidAsync("printMapifyContent", _svgId);
        }
    }

    private async Task DownloadAsync(string format)
    {
        // Ignores a second request while an export is running, and does nothing before the module
        // is loaded.
        if (_jsModule is null || _isDownloading) return;
        _isDownloading = true;
        StateHasChanged();

        try
        {
            // Base file name: for example, EntityType "Service" and EntityId 42 give
            // "mapify-Service-42". Injected graphs use one fixed name.
            var baseName = _isInjectedGraphMode
                ? "mapify-custom-graph"
                : $"mapify-{EntityType}-{EntityId}";
            // The module reports success as a boolean. A false result and JS errors are written to
            // the console rather than the logger, and the user sees no message.
            var success = await _jsModule.InvokeAsync<bool>("downloadMapifyImage", _svgId, format, baseName);
            if (!success)
            {
                Console.WriteLine($"Mapify image export failed for format '{format}'.");
            }
        }
        catch (JSException jsEx)
        {
            Console.WriteLine($"Mapify image export JS error: {jsEx.Message}");
        }
        catch (TaskCanceledException)
        {
            // User cancelled or navigation occurred; ignore
        }
        finally
        {
            // Always clears the overlay, even when CancelDownload already did.
            _isDownloading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Only hides the download overlay and allows downloads again; it passes nothing to the module.
    /// </summary>
    private void CancelDownload()
    {
        _isDownloading = false;
        StateHasChanged();
    }

    /// <summary>
    /// Redraws the current graph. In injected mode it replays the stored JSON with the current
    /// depth and limit and keeps the title. Otherwise it calls OpenAsync with the original entity,
    /// description, web site, depth and limit, which resets the other view toggles. _isRefreshing
    /// disables the Refresh button and spins its icon for the whole call.
    /// </summary>
    private async Task RefreshAsync()
    {
        _isRefreshing = true;
        StateHasChanged();

        try
        {
            if (_isInjectedGraphMode)
            {
                // OpenAsync manages loading and error state itself, so only this branch sets them.
                // Clearing the error brings the svg back into the body markup before the module
                // draws into it.
                _isLoading = true;
                _errorMessage = string.Empty;
                StateHasChanged();

                _jsModule ??= await JS.InvokeAsync<IJSObjectReference>("import", "./js/gallerel/mapifyModal.js");
                var result = await _jsModule.InvokeAsync<MapifyGraphResult>("initializeMapifyGraphFromData",
                    _svgId, _injectedGraphJson, EntityType, EntityId, _depth, _relationLimit);

                ApplyMapifyGraphResult(result, updateTitle: false);
            }
            else
            {
                await OpenAsync(_originalEntityType, _originalEntityId, _entityDescription, _entityWebSite, _depth, _relationLimit);
            }
        }
        catch (TaskCanceledException)
        {
            // These catches mainly serve the injected branch, since OpenAsync handles its own
            // exceptions.
            _errorMessage = "Refreshing the Mapify diagram was cancelled.";
            _isRelationLimitReached = false;
            _lastReturnedNodeCount = 0;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Mapify modal refresh failed for {EntityType} {EntityId}", EntityType, EntityId);
            _errorMessage = "Unable to refresh the Mapify diagram right now. Please try again.";
            _isRelationLimitReached = false;
            _lastReturnedNodeCount = 0;
        }
        finally
        {
            // Also resets loading, which the injected branch set above.
            _isLoading = false;
            _isRefreshing = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Folds a graph result into the view state. A trimmed error message wins: the limit flag and
    /// node count are zeroed, and the method stops after updating the focus type and icon, so title
    /// and details stay as they were. A null result counts as success, but only clears the icon and
    /// counters.
    /// </summary>
    private void ApplyMapifyGraphResult(MapifyGraphResult? result, bool updateTitle)
    {
        _errorMessage = result?.ErrorMessage?.Trim() ?? string.Empty;
        // For example, no error with IsLimitReached true and NodeCount 120 sets the flag and
        // stores 120 for the warning text. The same result with an error message stores false and
        // 0.
        _isRelationLimitReached = string.IsNullOrWhiteSpace(_errorMessage) && result?.IsLimitReached == true;
        _lastReturnedNodeCount = string.IsNullOrWhiteSpace(_errorMessage) ? result?.NodeCount ?? 0 : 0;

        // The focus type can differ from the requested one, and it changes the header icon and
        // display name.
        if (!string.IsNullOrWhiteSpace(result?.FocusedEntityType))
        {
            _currentFocusEntityType = result!.FocusedEntityType!;
        }

        _focusedIconSource = result?.FocusedIconSource;
        _focusedIconReference = result?.FocusedIconReference ?? string.Empty;

        if (!string.IsNullOrWhiteSpace(_errorMessage))
        {
            return;
        }

        // Only OpenAsync asks for a title update, and only a non-empty name replaces the
        // placeholder, for example "Mapify – Service: Billing".
        if (updateTitle && result is not null && !string.IsNullOrEmpty(result.Name))
        {
            _modalTitle = $"Mapify – {EntityTypeDisplayName}: {result.Name}";
        }

        // Description and web site from the result only fill blanks, so values passed by the
        // caller survive.
        if (string.IsNullOrWhiteSpace(_entityDescription) && !string.IsNullOrWhiteSpace(result?.Description))
        {
            _entityDescription = result.Description!;
        }

        if (string.IsNullOrWhiteSpace(_entityWebSite) && !string.IsNullOrWhiteSpace(result?.WebSite))
        {
            _entityWebSite = result.WebSite!;
        }

        // Same fill-only rule for the parent set. OpenAsync clears these fields first, while
        // injected mode may already have set them from options.
        if (string.IsNullOrWhiteSpace(_parentSetName))
        {
            _parentSetName = result?.ParentSetName ?? string.Empty;
        }

        if (_parentSetId is null)
        {
            _parentSetId = result?.ParentSetId;
        }
    }

    /// <summary>
    /// Turning the toggle on jumps to depth 9; turning it off returns to depth 1. The redraw is
    /// debounced like other toolbar changes.
    /// </summary>
    private async Task ToggleShowAllRelationsAsync()
    {
        _showAllRelations = !_showAllRelations;
        _depth = _showAllRelations ? MaxDepth : DefaultDepth;
        await DebouncedRefreshAsync();
    }

    /// <summary>
    /// Runs after the number input has written its parsed value into _depth. It clamps the value
    /// and syncs the toggle: for example, a typed 15 becomes 9 with the toggle on.
    /// </summary>
    private async Task OnDepthBindChangedAsync()
    {
        _depth = Math.Clamp(_depth, MinDepth, MaxDepth);
        _showAllRelations = _depth > DefaultDepth;
        await DebouncedRefreshAsync();
    }

    /// <summary>
    /// Step buttons. When the clamp leaves the depth unchanged, such as depth 1 with delta -1, no
    /// refresh is scheduled.
    /// </summary>
    private async Task AdjustDepthAsync(int delta)
    {
        var updated = Math.Clamp(_depth + delta, MinDepth, MaxDepth);
        if (updated == _depth)
        {
            return;
        }

        _depth = updated;
        _showAllRelations = _depth > DefaultDepth;
        await DebouncedRefreshAsync();
    }

    private async Task OnRelationLimitBindChangedAsync()
    {
        // Typed values are clamped into 100..500; for example, 50 becomes 100.
        _relationLimit = Math.Clamp(_relationLimit, MinRelationLimit, MaxRelationLimit);
        await DebouncedRefreshAsync();
    }

    /// <summary>
    /// These buttons are never disabled, so the clamp and early return stop changes at the bounds.
    /// At 100 the -10 button gives 100 and does nothing; at 495, +10 gives 500.
    /// </summary>
    private async Task AdjustRelationLimitAsync(int delta)
    {
        var updated = Math.Clamp(_relationLimit + delta, MinRelationLimit, MaxRelationLimit);
        if (updated == _relationLimit)
        {
            return;
        }

        _relationLimit = updated;
        await DebouncedRefreshAsync();
    }

    /// <summary>
    /// Each call cancels the previous call's delay and starts its own 300 ms wait. A cancelled wait
    /// throws TaskCanceledException, which is caught here so the superseded call ends quietly.
    /// Three quick clicks therefore lead to one refresh, 300 ms after the last click.
    /// </summary>
    private async Task DebouncedRefreshAsync()
    {
        _refreshDebounceCts?.Cancel();
        _refreshDebounceCts = new CancellationTokenSource();
        var token = _refreshDebounceCts.Token;

        try
        {
            await Task.Delay(300, token);
            await RefreshAsync();
        }
        catch (TaskCanceledException)
        {
        }
    }

    private async Task CloseAsync()
    {
        // Stops a pending debounced refresh so it cannot redraw after the dialog closes.
        _refreshDebounceCts?.Cancel();

        if (_jsModule is not null)
        {
            // Lets the module release the drawn graph before the svg leaves the page.
            await _jsModule.InvokeVoidAsync("destroyMapifyGraph", _svgId);
        }

        // Depth, limit and toggles are not reset here because both open methods set them.
        _isVisible = false;
        _isFullScreen = false;
        _isInjectedGraphMode = false;
        _isLoading = false;
        _injectedGraphJson = string.Empty;
        _errorMessage = string.Empty;
        StateHasChanged();
    }

    /// <summary>
    /// Escape closes the dialog. The handler sits on the dialog's root element, which tabindex -1
    /// makes focusable.
    /// </summary>
    private async Task HandleKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Escape")
        {
            await CloseAsync();
        }
    }

    /// <summary>
    /// Unregisters the script bridge, destroys the graph and disposes the module. A
    /// JSDisconnectedException, raised when the browser connection is gone, is swallowed so
    /// disposal still cancels the debounce and releases the .NET reference.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_jsModule is not null)
        {
            try
            {
                await _jsModule.InvokeVoidAsync("unregisterMapifyBridge");
                await _jsModule.InvokeVoidAsync("destroyMapifyGraph", _svgId);
                await _jsModule.DisposeAsync();
            }
            catch (JSDisconnectedException) { }
        }

        _refreshDebounceCts?.Cancel();
        _refreshDebounceCts?.Dispose();
        _dotNetRef?.Dispose();
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Renders the dialog only while visible, with the backdrop as a sibling after it. Each part
    /// sits in its own region, so the helper methods can number their frames from 0 independently.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_isVisible)
        {
            builder.OpenElement(0, "div");
            // The mapify-modal-active class ties the dialog to the z-index, toolbar and print
            // rules in MapifyStyles.
            builder.AddAttribute(1, "class", "modal show d-block mapify-modal-active");
            builder.AddAttribute(2, "tabindex", "-1");
            builder.AddAttribute(3, "role", "dialog");
            builder.AddAttribute(4, "aria-labelledby", "mapifyModalTitle");
            builder.AddAttribute(5, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", ModalDialogClass);
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "modal-content");

            builder.OpenRegion(10);
            RenderHeader(builder);
            builder.CloseRegion();

            builder.OpenRegion(11);
            RenderDetails(builder);
            builder.CloseRegion();

            builder.OpenRegion(12);
            RenderToolbar(builder);
            builder.CloseRegion();

            builder.OpenRegion(13);
            RenderBody(builder);
            builder.CloseRegion();

            builder.OpenRegion(14);
            RenderFooter(builder);
            builder.CloseRegion();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(15, "\r\n    <div class=\"modal-backdrop fade show mapify-modal-backdrop\"></div>");
        }

        // The styles stay in the output even when the dialog is hidden.
        builder.AddMarkupContent(16, MapifyStyles);
    }

    /// <summary>
    /// Header with an icon chosen by priority, then the title, then the maximize and close buttons.
    /// </summary>
    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "modal-header border-bottom-0 py-2 align-items-center");
        builder.OpenElement(2, "h5");
        builder.AddAttribute(3, "class", "modal-title mb-0 d-flex align-items-center");
        builder.AddAttribute(4, "id", "mapifyModalTitle");

        // Icon priority: the result's image icon, then the result's font icon class, then the icon
        // for the focus entity type.
        if (HasFocusedCustomIcon)
        {
            builder.OpenElement(5, "img");
            builder.AddAttribute(6, "src", FocusedCustomIconUrl);
            builder.AddAttribute(7, "alt");
            builder.AddAttribute(8, "class", "mr-1");
            builder.AddAttribute(9, "style", "width:1em;height:1em;object-fit:contain;vertical-align:text-bottom;");
            builder.CloseElement();
        }
        else if (HasFocusedFontAwesomeIcon)
        {
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", FocusedFontAwesomeIconClass + " mr-1");
            builder.AddAttribute(12, "data-fa-i2svg");
            builder.AddAttribute(13, "aria-hidden", "true");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", EntityTypeIconClass + " mr-1");
            builder.AddAttribute(16, "data-fa-i2svg");
            builder.AddAttribute(17, "aria-hidden", "true");
            builder.CloseElement();
        }

        builder.AddContent(18, _modalTitle);
        builder.CloseElement();
        builder.AddMarkupContent(19, "\r\n");

        builder.OpenElement(20, "a");
        builder.AddAttribute(21, "class", "close mr-0 pr-2");
        builder.AddAttribute(22, "style", "line-height:2em;font-size:1em");
        // Tooltip and icon switch with the fullscreen state.
        builder.AddAttribute(23, "title", _isFullScreen ? "Restore" : "Maximize");
        builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleFullScreen));
        builder.OpenElement(25, "i");
        builder.AddAttribute(26, "class", _isFullScreen ? "fa fa-lg fa-compress" : "fa fa-lg fa-expand");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(27, "\r\n");

        builder.OpenElement(28, "a");
        builder.AddAttribute(29, "class", "close ml-0 pl-2");
        builder.AddAttribute(30, "style", "line-height:1.3em");
        builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
        builder.AddMarkupContent(32, "<i class=\"far fa-times\"></i>");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Details strip under the header with description, web site and parent set; nothing is
    /// rendered when all three are blank.
    /// </summary>
    private void RenderDetails(RenderTreeBuilder builder)
    {
        if (string.IsNullOrWhiteSpace(_entityDescription)
            && string.IsNullOrWhiteSpace(_entityWebSite)
            && string.IsNullOrWhiteSpace(_parentSetName))
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "px-3 pt-1 pb-0 small border-bottom");

        if (!string.IsNullOrWhiteSpace(_entityDescription))
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "text-muted");
            builder.AddMarkupContent(4, "<i class=\"far fa-fw fa-quote-right\"></i> ");
            builder.AddContent(5, _entityDescription);
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(_entityWebSite))
        {
            builder.OpenElement(6, "div");
            builder.AddMarkupContent(7, "<i class=\"far fa-fw fa-globe\"></i>\r\n");
            builder.OpenElement(8, "a");
            // The web site value is written as the href only when it is an absolute http or https address.
            if (Uri.TryCreate(_entityWebSite, UriKind.Absolute, out var webSiteUri)
                && (webSiteUri.Scheme == Uri.UriSchemeHttp || webSiteUri.Scheme == Uri.UriSchemeHttps))
            {
                builder.AddAttribute(9, "href", webSiteUri.AbsoluteUri);
            }
            // When the address is not accepted the link has no href, so the text shows but does
            // not navigate.
            builder.AddAttribute(10, "target", "_blank");
            builder.AddContent(11, _entityWebSite);
            builder.AddContent(12, " ");
            builder.AddMarkupContent(13, "<sup><i class=\"far fa-external-link\"></i></sup>");
            builder.CloseElement();
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(_parentSetName))
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "text-muted");
            builder.AddMarkupContent(16, "<i class=\"far fa-fw fa-chart-diagram\"></i>\r\n<i class=\"far fa-fw fa-arrow-right\"></i>\r\n<i class=\"far fa-fw fa-diagram-nested\"></i>");

            // Links to the parent set page only for a positive id; null or 0 renders plain text.
            if (_parentSetId is > 0)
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

    /// <summary>
    /// Toggle drawn as a label around a hidden checkbox. Clicking the label changes the checkbox,
    /// and its onchange runs the handler, which flips its own state and ignores the event value.
    /// The class reflects the active state.
    /// </summary>
    private void RenderToggleButton(RenderTreeBuilder builder, bool isActive, string title, Func<Task> onChange, string content)
    {
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "btn btn-sm mr-1 mb-0 mapify-toggle-btn " + (isActive ? "mapify-toggle-btn-active" : "mapify-toggle-btn-enabled"));
        builder.AddAttribute(2, "title", title);
        builder.OpenElement(3, "input");
        builder.AddAttribute(4, "type", "checkbox");
        builder.AddAttribute(5, "class", "d-none");
        builder.AddAttribute(6, "checked", isActive);
        builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onChange));
        builder.CloseElement();
        builder.AddMarkupContent(8, content);
        builder.CloseElement();
    }

    /// <summary>
    /// A false value for disabled drops the attribute, so the button is enabled by default.
    /// </summary>
    private void RenderStepButton(RenderTreeBuilder builder, string title, Func<Task> onClick, string content, bool disabled = false)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "btn btn-outline-secondary");
        builder.AddAttribute(3, "title", title);
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddAttribute(5, "disabled", disabled);
        builder.AddMarkupContent(6, content);
        builder.CloseElement();
    }

    /// <summary>
    /// Toolbar with the label and deleted toggles, the depth and limit controls in entity mode
    /// only, refresh, print and the download menu, followed by the limit warning.
    /// </summary>
    private void RenderToolbar(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "modal-toolbar px-3 py-1 border-bottom");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "d-flex align-items-center modal-toolbar-inner");

        builder.OpenRegion(4);
        RenderToggleButton(builder, _showLabels, "Show edge labels", ToggleLabelsAsync,
            "\r\n<i class=\"far fa-fw fa-tags\"></i> Labels\r\n");
        builder.CloseRegion();
        builder.AddMarkupContent(5, "\r\n");

        builder.OpenRegion(6);
        RenderToggleButton(builder, _showDeleted, "Show deleted entities", ToggleDeletedAsync,
            "\r\n<i class=\"far fa-fw fa-trash-alt\"></i> Deleted\r\n");
        builder.CloseRegion();

        if (!_isInjectedGraphMode)
        {
            builder.OpenRegion(7);
            RenderToggleButton(builder, _showAllRelations, "Show all relations", ToggleShowAllRelationsAsync,
                "\r\n<i class=\"far fa-fw fa-infinity\"></i> Show all relations\r\n");
            builder.CloseRegion();
            builder.AddMarkupContent(8, "\r\n");

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "input-group input-group-sm mr-2");
            builder.AddAttribute(11, "style", "width: 7.5rem;");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "input-group-prepend");
            builder.OpenRegion(14);
            // Decrease is disabled at depth 1, and increase at depth 9.
            RenderStepButton(builder, "Decrease depth", () => AdjustDepthAsync(-1), "\r\n&lt;\r\n", _depth <= MinDepth);
            builder.CloseRegion();
            builder.AddMarkupContent(15, "\r\n");
            builder.AddMarkupContent(16, "<span class=\"input-group-text\" title=\"Graph depth (1–9)\"><i class=\"far fa-diagram-nested\"></i></span>");
            builder.CloseElement();
            builder.AddMarkupContent(17, "\r\n");
            builder.OpenElement(18, "input");
            builder.AddAttribute(19, "type", "number");
            builder.AddAttribute(20, "class", "form-control text-center modal-stepper-input");
            builder.AddAttribute(21, "min", MinDepth);
            builder.AddAttribute(22, "max", MaxDepth);
            builder.AddAttribute(23, "title", "Graph depth (1–9)");
            // Two-way binding written by hand. The value is formatted with invariant culture, the
            // binder parses the typed text back to int, and the lambda then clamps and schedules a
            // refresh. SetUpdatesAttributeName tells the renderer the event changes "value",
            // keeping its diff in step with the browser.
            builder.AddAttribute(24, "value", BindConverter.FormatValue(_depth, CultureInfo.InvariantCulture));
            builder.AddAttribute(25, "onchange", EventCallback.Factory.CreateBinder<int>(this, async value =>
            {
                _depth = value;
                await OnDepthBindChangedAsync();
            }, _depth, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(26, "\r\n");
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "input-group-append");
            builder.OpenRegion(29);
            RenderStepButton(builder, "Increase depth", () => AdjustDepthAsync(1), "\r\n&gt;\r\n", _depth >= MaxDepth);
            builder.CloseRegion();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(30, "\r\n");

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "input-group input-group-sm mr-2");
            builder.AddAttribute(33, "style", "width: 13rem;");
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "input-group-prepend");
            builder.OpenRegion(36);
            // Double arrows change the limit by 10 and single arrows by 1; the clamp, not a
            // disabled state, handles the bounds.
            RenderStepButton(builder, "Decrease by " + RelationLimitQuickStep, () => AdjustRelationLimitAsync(-RelationLimitQuickStep), "\r\n&lt;&lt;\r\n");
            builder.CloseRegion();
            builder.AddMarkupContent(37, "\r\n");
            builder.OpenRegion(38);
            RenderStepButton(builder, "Decrease by 1", () => AdjustRelationLimitAsync(-1), "\r\n&lt;\r\n");
            builder.CloseRegion();
            builder.AddMarkupContent(39, "\r\n");
            builder.AddMarkupContent(40, "<span class=\"input-group-text\" title=\"Relation limit (100–500)\"><i class=\"far fa-fw fa-filter\"></i></span>");
            builder.CloseElement();
            builder.AddMarkupContent(41, "\r\n");
            builder.OpenElement(42, "input");
            builder.AddAttribute(43, "type", "number");
            builder.AddAttribute(44, "class", "form-control text-center modal-stepper-input");
            builder.AddAttribute(45, "min", MinRelationLimit);
            builder.AddAttribute(46, "max", MaxRelationLimit);
            builder.AddAttribute(47, "title", "Relation limit (100–500)");
            builder.AddAttribute(48, "value", BindConverter.FormatValue(_relationLimit, CultureInfo.InvariantCulture));
            builder.AddAttribute(49, "onchange", EventCallback.Factory.CreateBinder<int>(this, async value =>
            {
                _relationLimit = value;
                await OnRelationLimitBindChangedAsync();
            }, _relationLimit, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(50, "\r\n");
            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "input-group-append");
            builder.OpenRegion(53);
            RenderStepButton(builder, "Increase by 1", () => AdjustRelationLimitAsync(1), "\r\n&gt;\r\n");
            builder.CloseRegion();
            builder.AddMarkupContent(54, "\r\n");
            builder.OpenRegion(55);
            RenderStepButton(builder, "Increase by " + RelationLimitQuickStep, () => AdjustRelationLimitAsync(RelationLimitQuickStep), "\r\n&gt;&gt;\r\n");
            builder.CloseRegion();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(56, "button");
        builder.AddAttribute(57, "type", "button");
        builder.AddAttribute(58, "class", "btn btn-sm btn-outline-secondary mr-1");
        builder.AddAttribute(59, "title", "Refresh");
        builder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RefreshAsync));
        // Disabled while a refresh runs, including debounced refreshes once they start.
        builder.AddAttribute(61, "disabled", _isRefreshing);
        builder.OpenElement(62, "i");
        builder.AddAttribute(63, "class", "far fa-fw fa-arrow-rotate-left" + (_isRefreshing ? " fa-spin" : ""));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(64, "\r\n");

        builder.OpenElement(65, "button");
        builder.AddAttribute(66, "type", "button");
        builder.AddAttribute(67, "class", "btn btn-sm btn-outline-secondary mr-1 printbtn");
        builder.AddAttribute(68, "title", "Print");
        builder.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PrintAsync));
        builder.AddMarkupContent(70, "<i class=\"far fa-fw fa-print\"></i>");
        builder.CloseElement();
        builder.AddMarkupContent(71, "\r\n");

        // Download menu offering SVG, PNG and JPG; each item passes its format string to
        // DownloadAsync.
        builder.OpenElement(72, "div");
        builder.AddAttribute(73, "class", "btn-group btn-group-sm mr-1");
        builder.AddMarkupContent(74, "<button type=\"button\" class=\"btn btn-outline-secondary dropdown-toggle\" data-toggle=\"dropdown\" aria-haspopup=\"true\" aria-expanded=\"false\" title=\"Download as image\"><i class=\"far fa-fw fa-download\"></i></button>\r\n");
        builder.OpenElement(75, "div");
        builder.AddAttribute(76, "class", "dropdown-menu dropdown-menu-right");
        builder.OpenRegion(77);
        RenderDownloadItem(builder, "svg", "<i class=\"far fa-fw fa-file-code mr-1\"></i> SVG");
        builder.CloseRegion();
        builder.AddMarkupContent(78, "\r\n");
        builder.OpenRegion(79);
        RenderDownloadItem(builder, "png", "<i class=\"far fa-fw fa-file-image mr-1\"></i> PNG");
        builder.CloseRegion();
        builder.AddMarkupContent(80, "\r\n");
        builder.OpenRegion(81);
        RenderDownloadItem(builder, "jpg", "<i class=\"far fa-fw fa-file-image mr-1\"></i> JPG");
        builder.CloseRegion();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        // The warning shows only in entity mode, after a successful load that hit the limit.
        if (_isRelationLimitReached && !_isInjectedGraphMode && string.IsNullOrWhiteSpace(_errorMessage))
        {
            builder.OpenElement(82, "div");
            builder.AddAttribute(83, "class", "alert alert-warning mx-3 mt-2 mb-0 py-2");
            builder.AddAttribute(84, "role", "alert");
            builder.AddMarkupContent(85, "<i class=\"far fa-fw fa-triangle-exclamation\"></i> ");
            builder.AddContent(86, RelationLimitWarningText);
            builder.CloseElement();
        }
    }

    /// <summary>
    /// The lambda captures format, so each menu item exports its own format.
    /// </summary>
    private void RenderDownloadItem(RenderTreeBuilder builder, string format, string content)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", "dropdown-item");
        builder.AddAttribute(2, "type", "button");
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadAsync(format)));
        builder.AddMarkupContent(4, content);
        builder.CloseElement();
    }

    /// <summary>
    /// The body holds either the svg the module draws into or the error alert. Loading and download
    /// overlays sit on top, positioned against the body's relative position.
    /// </summary>
    private void RenderBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "modal-body");
        builder.AddAttribute(2, "style", "position:relative;");

        // The svg is left out while an error is shown, so the error must be cleared and rendered
        // before the module can draw again.
        if (string.IsNullOrWhiteSpace(_errorMessage))
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "mapify-d3-container");
            builder.AddAttribute(5, "style", "width:100%; height:60vh; min-height:400px;");
            builder.AddElementReferenceCapture(6, value => _d3Container = value);
            builder.OpenElement(7, "svg");
            builder.AddAttribute(8, "id", _svgId);
            builder.AddAttribute(9, "style", "width:100%; height:100%;");
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "alert alert-danger mb-0");
            builder.AddAttribute(12, "role", "alert");
            builder.AddMarkupContent(13, "<i class=\"far fa-fw fa-triangle-exclamation\"></i> ");
            builder.AddContent(14, _errorMessage);
            builder.CloseElement();
        }

        if (_isLoading)
        {
            builder.AddMarkupContent(15, "<div class=\"mapify-loading-overlay\"><div class=\"text-center text-muted\"><i class=\"far fa-spinner fa-spin fa-2x\"></i>\r\n<div class=\"mt-2\">Loading diagram…</div></div></div>");
        }

        if (_isDownloading)
        {
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "mapify-download-overlay");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "text-center");
            builder.AddMarkupContent(20, "<i class=\"far fa-spinner fa-spin fa-2x mb-2\"></i>\r\n");
            builder.AddMarkupContent(21, "<div class=\"mb-2\">Generating image…</div>\r\n");
            builder.OpenElement(22, "button");
            builder.AddAttribute(23, "type", "button");
            builder.AddAttribute(24, "class", "btn btn-sm btn-outline-secondary");
            // Cancel only clears the overlay through CancelDownload.
            builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDownload));
            builder.AddMarkupContent(26, "\r\nCancel\r\n");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.AddMarkupContent(27, "\r\n");
    }

    /// <summary>
    /// Footer with the icon license caption and a Close button that calls CloseAsync, like the
    /// header's close icon.
    /// </summary>
    private void RenderFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "modal-footer justify-content-between align-items-center");
        builder.AddMarkupContent(2, "<div class=\"diagram-license-caption mr-2\"><small><i class=\"far fa-fw fa-circle-info\" aria-hidden=\"true\"></i> Azure icons are used with permission from Microsoft. Font Awesome icons are used under applicable license terms.</small></div>\r\n");
        builder.OpenElement(3, "button");
        builder.AddAttribute(4, "type", "button");
        builder.AddAttribute(5, "class", "btn btn-primary");
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
        builder.AddMarkupContent(7, "<i class=\"far fa-fw fa-times\"></i> Close");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Summary returned by the module's initialize calls. A set ErrorMessage means failure,
    /// NodeCount and IsLimitReached feed the limit warning, and the remaining fields fill the
    /// title, details and icon.
    /// </summary>
    private sealed class MapifyGraphResult
    {
        public string? Name { get; set; }
        public string? Description { get; set; }
        public string? WebSite { get; set; }
        public string? ParentSetName { get; set; }
        public int? ParentSetId { get; set; }
        public string? FocusedEntityType { get; set; }
        public int? FocusedIconSource { get; set; }
        public string? FocusedIconReference { get; set; }
        public int NodeCount { get; set; }
        public bool IsLimitReached { get; set; }
        public string? ErrorMessage { get; set; }
    }

    /// <summary>
    /// Optional metadata for OpenWithGraphAsync. Every member may be null, and a blank EntityType
    /// becomes "C4Diagram".
    /// </summary>
    public sealed class InjectedGraphOpenRequest
    {
        public string? Description { get; set; }
        public string? WebSite { get; set; }
        public string? ParentSetName { get; set; }
        public int? ParentSetId { get; set; }
        public string? EntityType { get; set; }
        public int? EntityId { get; set; }
    }
}
