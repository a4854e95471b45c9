/*
 * Renders a modal for one C4 diagram. It shows the diagram's metadata, an SVG preview and buttons
 * that change its lifecycle state. The modal opens through OpenAsync or through a script bridge
 * registered on first render. It fetches api/C4Diagrams/{id}, parses the response into private
 * fields and rebuilds the action list from the diagram state, and the render tree is built by hand
 * from those fields. Preview downloads the SVG under a shared cancellation token source that
 * leaving preview, closing and disposal all cancel. Lifecycle actions first show a confirmation
 * popover, then send the request, notify the parent and close.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

using Gallerel.Libraries.Model.Config.Types;


namespace Gallerel.WebClientCore.Components
{
    /// <summary>
    /// Interactive action modal with lifecycle state management, live metadata, and preview mode.
    /// </summary>
    public class C4DiagramActionModal : ComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// A named client "WebApiClient" is created inside each HTTP method, and the relative URLs
        /// such as api/C4Diagrams/{id} resolve against the base address configured for that named
        /// client.
        /// </summary>
        [Inject] private IHttpClientFactory HttpClientFactory { get; set; } = default!;
        /// <summary>
        /// Used only to register the script bridge in OnAfterRenderAsync and to tear it down in
        /// DisposeAsync.
        /// </summary>
        [Inject] private IJSRuntime JS { get; set; } = default!;

        /// <summary>
        /// Raised after a lifecycle action succeeds. The opener refreshes its row.
        /// </summary>
        [Parameter] public EventCallback OnDiagramStateChanged { get; set; }

        /// <summary>
        /// Raised when the modal is closed (close button/escape/backdrop or after a successful action).
        /// </summary>
        [Parameter] public EventCallback OnClosed { get; set; }

        /// <summary>
        /// Created once on first render and handed to script so window.gallerelC4ActionModal.open
        /// can call back into this instance; released in DisposeAsync.
        /// </summary>
        private DotNetObjectReference<C4DiagramActionModal>? _dotNetRef;
        /// <summary>
        /// When false, BuildRenderTree emits nothing at all.
        /// </summary>
        private bool _isVisible;
        /// <summary>
        /// True from OpenAsync until LoadDiagramDetailsAsync finishes, success or failure; while
        /// set, the body shows a spinner instead of metadata or preview.
        /// </summary>
        private bool _isLoading;
        private string? _loadError;
        /// <summary>
        /// Decides whether the body shows the preview or the metadata, and is copied into the
        /// Preview action's IsActive flag, so BuildActions must run after each change.
        /// </summary>
        private bool _isPreviewMode;
        private bool _previewLoading;
        private bool _previewError;
        private string? _previewSvgDataUri;
        /// <summary>
        /// Shared by EnterPreviewAsync, ExitPreview, CloseAsync and DisposeAsync; each new preview
        /// request cancels the previous source so a late response cannot fill the image after the
        /// user has left preview.
        /// </summary>
        private CancellationTokenSource? _previewCts;
        /// <summary>
        /// LifecycleKey of the action whose confirmation popover is open, or null; at most one
        /// popover shows, because RenderAction compares every action's key against this single
        /// value.
        /// </summary>
        private string? _modalConfirmingAction;
        /// <summary>
        /// True while a lifecycle request is in flight; it disables the lifecycle buttons and the
        /// popover's Confirm and Cancel buttons so the request cannot be started twice.
        /// </summary>
        private bool _lifecycleLoading;
        /// <summary>
        /// Message shown in the footer after a failed lifecycle request; cleared on open, when a
        /// confirmation is shown and at the start of each attempt.
        /// </summary>
        private string? _lifecycleError;
        private int _diagramId;
        private int _setId;
        private string _diagramName = string.Empty;
        private string? _description;
        private C4DiagramType _diagramType;
        /// <summary>
        /// Selects which lifecycle actions BuildActions adds; it becomes Active when the response
        /// omits DiagramState.
        /// </summary>
        private C4DiagramState _diagramState;
        private DateTime _created;
        private DateTime _changed;
        private int? _ownerId;
        /// <summary>
        /// Derived only from _ownerId as "Owner #" plus the id, so OwnerId 12 gives "Owner #12".
        /// </summary>
        private string? _ownerDisplayName;
        private int? _scopeEntityType;
        private string? _scopeEntityName;
        private List<string> _articleTags = new List<string>();
        /// <summary>
        /// Each entry pairs a metadata name with its nonblank values joined by ", ".
        /// </summary>
        private List<(string Name, string Value)> _customMetaDatas = new List<(string Name, string Value)>();
        /// <summary>
        /// Replaced whole by BuildActions rather than edited in place; RenderFooter draws the
        /// entries in list order.
        /// </summary>
        private List<ActionDescriptor> _actions = new List<ActionDescriptor>();

        // Action definitions - strongly typed
        private sealed record ActionDescriptor(
            string Label,
            string IconClass,
            ActionKind Kind,
            string? Url = null,
            Func<Task>? Handler = null,
            bool IsActive = false,
            string? ButtonClass = null,
            string? ConfirmButtonClass = null,
            string? LifecycleKey = null,
            string? Tooltip = null,
            string? ConfirmText = null);

        /// <summary>
        /// Chooses how RenderAction draws an action: InlineAction as a button that runs Handler,
        /// NewTab as a link that opens Url in a new tab, and LifecycleAction as a button that first
        /// opens a confirmation popover.
        /// </summary>
        private enum ActionKind
        {
            InlineAction,
            NewTab,
            LifecycleAction
        }

        /// <summary>
        /// Opens the modal for a specific diagram and loads full metadata.
        /// </summary>
        public async Task OpenAsync(int diagramId, int setId)
        {
            // Preview, confirmation and error flags are reset so that state from an earlier
            // opening does not carry over into this one.
            _diagramId = diagramId;
            _setId = setId;
            _isVisible = true;
            _isLoading = true;
            _loadError = null;
            _isPreviewMode = false;
            _previewSvgDataUri = null;
            _previewLoading = false;
            _previewError = false;
            _modalConfirmingAction = null;
            _lifecycleLoading = false;
            _lifecycleError = null;

            // Actions are built before loading so the footer has Preview, View and Edit while the
            // spinner runs; the lifecycle entries follow whatever _diagramState holds until
            // ParseDiagramDetails sets it and rebuilds the list.
            BuildActions();
            // Rendering here, before the request is awaited, makes the spinner visible while the
            // details load.
            StateHasChanged();

            // Load full diagram details
            await LoadDiagramDetailsAsync();
        }

        /// <summary>
        /// Closes the modal, exits preview if active.
        /// </summary>
        public async Task CloseAsync()
        {
            // Cancelling the preview token ends any pending SVG download, and EnterPreviewAsync
            // then returns quietly through its cancellation catch.
            _isVisible = false;
            _isPreviewMode = false;

            _previewCts?.Cancel();
            _previewCts?.Dispose();
            _previewCts = null;
            _previewSvgDataUri = null;

            StateHasChanged();
            // OnClosed fires after the re-render, including when CloseAsync is reached from a
            // successful lifecycle action.
            await OnClosed.InvokeAsync();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The bridge is set up once per component instance; later renders skip this block.
            if (firstRender)
            {
                _dotNetRef = DotNetObjectReference.Create(this);
                // Defines a global helper through eval; that helper stores an object whose open
                // function calls OpenFromJs on the .NET reference passed to it.
                await JS.InvokeVoidAsync("eval", @"
                window._registerC4ActionModalBridge = function(dotNetRef) {
                    window.gallerelC4ActionModal = {
                        open: function(diagramId, setId) {
                            dotNetRef.invokeMethodAsync('OpenFromJs', diagramId, setId);
                        }
                    };
                };
            ");
                // Passing the reference lets script code call
                // window.gallerelC4ActionModal.open(id, setId), which routes to OpenFromJs.
                await JS.InvokeVoidAsync("_registerC4ActionModalBridge", _dotNetRef);
            }
        }

        /// <summary>
        /// The method name must match the 'OpenFromJs' string used in the script bridge.
        /// </summary>
        [JSInvokable]
        public async Task OpenFromJs(int diagramId, int setId)
        {
            await OpenAsync(diagramId, setId);
        }

        private async Task HandleKeyDown(KeyboardEventArgs e)
        {
            // The modal div carries tabindex -1, so it can hold focus and receive keydown; every
            // key other than Escape is ignored.
            if (e.Key == "Escape")
            {
                await CloseAsync();
            }
        }

        /// <summary>
        /// Wired to the outer modal div; clicks inside the dialog never arrive here, because the
        /// dialog stops onclick from propagating.
        /// </summary>
        private async Task HandleBackdropClick(MouseEventArgs e)
        {
            await CloseAsync();
        }

        private async Task LoadDiagramDetailsAsync()
        {
            try
            {
                // Any failure lands in the catch and is shown as _loadError in place of the
                // metadata, whether it is a non-success status or a JSON shape ParseDiagramDetails
                // cannot read, such as a non-numeric DiagramType.
                var client = HttpClientFactory.CreateClient("WebApiClient");
                var response = await client.GetAsync($"api/C4Diagrams/{_diagramId}");
                response.EnsureSuccessStatusCode();

                var json = await response.Content.ReadAsStringAsync();
                ParseDiagramDetails(json);
            }
            catch (Exception ex)
            {
                _loadError = $"Failed to load diagram details: {ex.Message}";
            }
            finally
            {
                // Cleared in finally so the spinner ends on success and on failure alike.
                _isLoading = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Reads the diagram object from the API envelope or from a flat object, overwrites every
        /// metadata field, then rebuilds the actions because the state may have changed.
        /// </summary>
        private void ParseDiagramDetails(string json)
        {
            using var jsonDocument = JsonDocument.Parse(json);
            var root = jsonDocument.RootElement;

            // The API returns a ModelInstancePublishGenericModel envelope:
            // { "Collection": { "Items": [{ "Data": { ...diagram fields... } }] }, "Model": { ...capabilities... } }
            JsonElement diagram;
            // Example: {"Collection":{"Items":[{"Data":{"Name":"X"}}]}} uses the Data object, and
            // an item without Data is used as it stands. A missing Collection or an empty Items
            // array falls back to treating the root as the diagram.
            if (root.TryGetProperty("Collection", out var collection)
                && collection.TryGetProperty("Items", out var items)
                && items.GetArrayLength() > 0)
            {
                var item = items[0];
                diagram = item.TryGetProperty("Data", out var data) ? data : item;
            }
            else
            {
                // Fallback: assume flat object
                diagram = root;
            }

            // Missing fields fall back: Name to an empty string, dates to default (which
            // FormatDate shows as "—") and the nullable fields to null.
            _diagramName = diagram.TryGetProperty("Name", out var nameProp) ? nameProp.GetString() ?? string.Empty : string.Empty;
            _description = diagram.TryGetProperty("Description", out var descProp) && descProp.ValueKind != JsonValueKind.Null ? descProp.GetString() : null;
            // The enum is cast from the raw integer, so a number outside the named members is kept
            // as is and later shown through the default arms of the GetState helpers.
            _diagramType = diagram.TryGetProperty("DiagramType", out var typeProp) ? (C4DiagramType)typeProp.GetInt32() : C4DiagramType.C4ViewConfiguration;
            _diagramState = diagram.TryGetProperty("DiagramState", out var stateProp) ? (C4DiagramState)stateProp.GetInt32() : C4DiagramState.Active;
            _created = diagram.TryGetProperty("Created", out var createdProp) && createdProp.ValueKind != JsonValueKind.Null ? createdProp.GetDateTime() : default;
            _changed = diagram.TryGetProperty("Changed", out var changedProp) && changedProp.ValueKind != JsonValueKind.Null ? changedProp.GetDateTime() : default;
            _ownerId = diagram.TryGetProperty("OwnerId", out var ownerProp) && ownerProp.ValueKind != JsonValueKind.Null ? ownerProp.GetInt32() : null;
            _ownerDisplayName = _ownerId.HasValue ? $"Owner #{_ownerId.Value}" : null;
            _scopeEntityType = diagram.TryGetProperty("ScopeEntityType", out var scopeTypeProp) && scopeTypeProp.ValueKind != JsonValueKind.Null ? scopeTypeProp.GetInt32() : null;
            _scopeEntityName = diagram.TryGetProperty("ScopeEntityName", out var scopeNameProp) && scopeNameProp.ValueKind != JsonValueKind.Null ? scopeNameProp.GetString() : null;

            // Parse tags from ArticleTags array
            _articleTags = new List<string>();
            // Only tags whose Name is a nonblank string are kept; a missing or non-array
            // ArticleTags leaves the list empty.
            if (diagram.TryGetProperty("ArticleTags", out var tagsProp) && tagsProp.ValueKind == JsonValueKind.Array)
            {
                foreach (var tag in tagsProp.EnumerateArray())
                {
                    var tagName = tag.TryGetProperty("Name", out var tagNameProp) ? tagNameProp.GetString() : null;
                    if (!string.IsNullOrWhiteSpace(tagName))
                    {
                        _articleTags.Add(tagName);
                    }
                }
            }

            // Parse custom metadata from CustomMetaDatas array
            _customMetaDatas = new List<(string Name, string Value)>();
            if (diagram.TryGetProperty("CustomMetaDatas", out var customMetaProp) && customMetaProp.ValueKind == JsonValueKind.Array)
            {
                foreach (var meta in customMetaProp.EnumerateArray())
                {
                    // Example: {"Name":"Team","CustomValues":[{"Value":"A"},{"Value":"
                    // "},{"Value":"B"}]} yields ("Team", "A, B"), and an entry without a Name is
                    // labelled "—".
                    var metaName = meta.TryGetProperty("Name", out var metaNameProp) ? metaNameProp.GetString() ?? "—" : "—";
                    var metaValue = string.Empty;

                    if (meta.TryGetProperty("CustomValues", out var valuesProp) && valuesProp.ValueKind == JsonValueKind.Array)
                    {
                        var values = new List<string>();
                        foreach (var val in valuesProp.EnumerateArray())
                        {
                            var valueStr = val.TryGetProperty("Value", out var valueProp) ? valueProp.GetString() : null;
                            if (!string.IsNullOrWhiteSpace(valueStr))
                            {
                                values.Add(valueStr);
                            }
                        }
                        metaValue = string.Join(", ", values);
                    }

                    // Entries whose values are all blank or missing are dropped, so they never
                    // appear as empty rows.
                    if (!string.IsNullOrWhiteSpace(metaValue))
                    {
                        _customMetaDatas.Add((metaName, metaValue));
                    }
                }
            }

            // Rebuilt here because the lifecycle actions depend on the _diagramState just parsed.
            BuildActions();
        }

        /// <summary>
        /// Creates a fresh list with the three universal actions, then adds the lifecycle actions
        /// for the current state; any state other than Draft, Active or Archived leaves only the
        /// universal three. Preview's IsActive is a snapshot of _isPreviewMode, so the list must be
        /// rebuilt whenever preview is entered or left.
        /// </summary>
        private void BuildActions()
        {
            _actions = new List<ActionDescriptor>
            {
                // Universal actions
                new ActionDescriptor(
                    Label: "Preview",
                    IconClass: "far fa-fw fa-eye",
                    Kind: ActionKind.InlineAction,
                    Handler: EnterPreviewAsync,
                    IsActive: _isPreviewMode
                ),
                new ActionDescriptor(
                    Label: "View",
                    IconClass: "far fa-fw fa-external-link",
                    Kind: ActionKind.NewTab,
                    Url: $"/Repository/C4Diagrams/{_diagramId}/view"
                ),
                new ActionDescriptor(
                    Label: "Edit",
                    IconClass: "far fa-fw fa-pencil-alt",
                    Kind: ActionKind.NewTab,
                    Url: $"/Repository/C4Diagrams/{_diagramId}/design"
                )
            };

            // State-driven lifecycle actions
            switch (_diagramState)
            {
                // Draft adds Promote to Active and Hard Delete, Active adds Create New Draft and
                // Archive, and Archived adds Restore to Draft. Each LifecycleKey must match a case
                // in ExecuteModalLifecycleAsync.
                case C4DiagramState.Draft:
                    _actions.Add(new ActionDescriptor(
                        Label: "Promote to Active",
                        IconClass: "far fa-fw fa-arrow-up",
                        Kind: ActionKind.LifecycleAction,
                        ButtonClass: "btn-outline-success",
                        ConfirmButtonClass: "btn-success",
                        LifecycleKey: "promote"
                    ));
                    _actions.Add(new ActionDescriptor(
                        Label: "Hard Delete",
                        IconClass: "far fa-fw fa-trash",
                        Kind: ActionKind.LifecycleAction,
                        ButtonClass: "btn-outline-danger",
                        ConfirmButtonClass: "btn-danger",
                        LifecycleKey: "delete",
                        Tooltip: "Permanently hard deletes this diagram. This action cannot be undone.",
                        ConfirmText: "This will permanently hard delete this diagram. Prefer soft delete? Use Archive by setting Diagram State instead."
                    ));
                    break;

                case C4DiagramState.Active:
                    _actions.Add(new ActionDescriptor(
                        Label: "Create New Draft",
                        IconClass: "far fa-fw fa-copy",
                        Kind: ActionKind.LifecycleAction,
                        ButtonClass: "btn-outline-info",
                        ConfirmButtonClass: "btn-info",
                        LifecycleKey: "createDraft"
                    ));
                    _actions.Add(new ActionDescriptor(
                        Label: "Archive",
                        IconClass: "far fa-fw fa-archive",
                        Kind: ActionKind.LifecycleAction,
                        ButtonClass: "btn-outline-warning",
                        ConfirmButtonClass: "btn-warning",
                        LifecycleKey: "archive",
                        Tooltip: "Archive this diagram to remove it from active navigation. This action is reversible.",
                        ConfirmText: "This will archive the diagram. You can restore it later."
                    ));
                    break;

                case C4DiagramState.Archived:
                    _actions.Add(new ActionDescriptor(
                        Label: "Restore to Draft",
                        IconClass: "far fa-fw fa-undo",
                        Kind: ActionKind.LifecycleAction,
                        ButtonClass: "btn-outline-secondary",
                        ConfirmButtonClass: "btn-primary",
                        LifecycleKey: "restore"
                    ));
                    break;
            }
        }

        /// <summary>
        /// The flags and the action list are updated and rendered before the request, so the
        /// Preview button looks active and the spinner appears at once.
        /// </summary>
        private async Task EnterPreviewAsync()
        {
            _isPreviewMode = true;
            _previewLoading = true;
            _previewError = false;
            _previewSvgDataUri = null;
            BuildActions();
            StateHasChanged();

            // Cancelling the old source first makes a still-running earlier preview end in its
            // cancellation catch, instead of overwriting this request's result.
            _previewCts?.Cancel();
            _previewCts?.Dispose();
            _previewCts = new CancellationTokenSource();
            var token = _previewCts.Token;

            try
            {
                var client = HttpClientFactory.CreateClient("WebApiClient");
                using var response = await client.GetAsync($"api/C4Diagrams/{_diagramId}/export.svg", token);
                response.EnsureSuccessStatusCode();

                var svgBytes = await response.Content.ReadAsByteArrayAsync(token);
                // The SVG bytes are embedded as a base64 data URI, so the img element shows them
                // without making a second request.
                _previewSvgDataUri = $"data:image/svg+xml;base64,{Convert.ToBase64String(svgBytes)}";
                _previewLoading = false;
                StateHasChanged();
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                // Preview was cancelled by leaving preview or closing the modal
                return;
            }
            catch (Exception)
            {
                // An HttpClient timeout also raises a cancellation exception, but this token is
                // not cancelled, so it reaches this catch and shows the fallback. When leaving
                // preview cancelled the token, nothing is changed.
                if (!token.IsCancellationRequested)
                {
                    _previewLoading = false;
                    _previewError = true;
                    StateHasChanged();
                }
            }
        }

        /// <summary>
        /// Cancels the pending download and clears every preview flag so a later EnterPreviewAsync
        /// starts fresh; the rebuild removes the Preview button's active style.
        /// </summary>
        private void ExitPreview()
        {
            _isPreviewMode = false;

            _previewCts?.Cancel();
            _previewCts?.Dispose();
            _previewCts = null;
            _previewSvgDataUri = null;
            _previewLoading = false;
            _previewError = false;

            BuildActions();
            StateHasChanged();
        }

        /// <summary>
        /// The three state helpers map the known states to a badge class, an icon and a label; any
        /// other value gets a secondary badge, a question icon and the enum's ToString text.
        /// </summary>
        private static string GetStateBadgeClass(C4DiagramState state) => state switch
        {
            C4DiagramState.Active => "badge badge-success",
            C4DiagramState.Draft => "badge badge-warning",
            C4DiagramState.Archived => "badge badge-danger",
            _ => "badge badge-secondary"
        };

        private static string GetStateIcon(C4DiagramState state) => state switch
        {
            C4DiagramState.Active => "far fa-check-circle",
            C4DiagramState.Draft => "far fa-pencil-alt",
            C4DiagramState.Archived => "far fa-archive",
            _ => "far fa-question-circle"
        };

        private static string GetStateLabel(C4DiagramState state) => state switch
        {
            C4DiagramState.Active => "Active",
            C4DiagramState.Draft => "Draft",
            C4DiagramState.Archived => "Archived",
            _ => state.ToString()
        };

        /// <summary>
        /// Example: 2 gives "Service" and 7 gives "Type 7".
        /// </summary>
        private static string GetScopeEntityTypeName(int scopeEntityType) => scopeEntityType switch
        {
            1 => "System",
            2 => "Service",
            _ => $"Type {scopeEntityType}"
        };

        /// <summary>
        /// The default DateTime, which ParseDiagramDetails stores for missing or null dates, is
        /// shown as "—".
        /// </summary>
        private static string FormatDate(DateTime date) => date == default ? "—" : date.ToString("yyyy-MM-dd HH:mm");

        /// <summary>
        /// Opening a confirmation clears any earlier lifecycle error; setting a different key moves
        /// the popover to that action.
        /// </summary>
        private void ShowModalConfirmation(string actionKey)
        {
            _modalConfirmingAction = actionKey;
            _lifecycleError = null;
            StateHasChanged();
        }

        /// <summary>
        /// Also resets _lifecycleLoading, although the Cancel button is disabled while a request
        /// runs.
        /// </summary>
        private void DismissModalConfirmation()
        {
            _modalConfirmingAction = null;
            _lifecycleLoading = false;
            StateHasChanged();
        }

        /// <summary>
        /// The loading flag is set and rendered first, so the spinner and the disabled buttons show
        /// for the whole request.
        /// </summary>
        private async Task ExecuteModalLifecycleAsync(string actionKey)
        {
            _lifecycleLoading = true;
            _lifecycleError = null;
            StateHasChanged();

            try
            {
                var client = HttpClientFactory.CreateClient("WebApiClient");

                // promote, createDraft and delete call dedicated endpoints with an empty body,
                // while archive and restore do a read-modify-write of the whole diagram. A key
                // that matches no case sends nothing and is still treated as success below.
                switch (actionKey)
                {
                    case "promote":
                        using (var response = await client.PostAsync($"api/C4Diagrams/{_diagramId}/promote", null))
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        break;

                    case "archive":
                        await UpdateDiagramStateAsync(client, _diagramId, C4DiagramState.Archived);
                        break;

                    case "restore":
                        await UpdateDiagramStateAsync(client, _diagramId, C4DiagramState.Draft);
                        break;

                    case "createDraft":
                        // C# passes int enum explicitly to clone endpoint's int query param
                        using (var response = await client.PostAsync($"api/C4Diagrams/{_diagramId}/clone?diagramState={(int)C4DiagramState.Draft}", null))
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        break;

                    case "delete":
                        using (var response = await client.DeleteAsync($"api/C4Diagrams/{_diagramId}"))
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        break;
                }

                // Success: notify parent and close
                await OnDiagramStateChanged.InvokeAsync();
                // CloseAsync also raises OnClosed, so the parent receives OnDiagramStateChanged
                // followed by OnClosed.
                await CloseAsync();
            }
            catch (Exception ex)
            {
                // On failure the popover closes and the message appears in the footer; the modal
                // stays open so the user can try again.
                _lifecycleError = ex.Message;
                _lifecycleLoading = false;
                _modalConfirmingAction = null;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Expects the envelope shape. GetProperty throws when Collection, Items or Data is
        /// missing, and indexing an empty Items array throws; the caller shows these as
        /// _lifecycleError. Only DiagramState changes, and every other field of Data is sent back
        /// as it was read, so restore writes (int)C4DiagramState.Draft into DiagramState.
        /// </summary>
        private static async Task UpdateDiagramStateAsync(HttpClient client, int diagramId, C4DiagramState newState)
        {
            // GET the full model (with Model capabilities)
            using var getResponse = await client.GetAsync($"api/C4Diagrams/{diagramId}");
            getResponse.EnsureSuccessStatusCode();

            var getJson = await getResponse.Content.ReadAsStringAsync();
            using var getDoc = JsonDocument.Parse(getJson);
            var root = getDoc.RootElement;

            // Extract Collection.Items[0].Data (the diagram domain object)
            var dataElement = root
                .GetProperty("Collection")
                .GetProperty("Items")[0]
                .GetProperty("Data");

            // Parse to JsonNode, set DiagramState, and PUT back
            var dataNode = JsonNode.Parse(dataElement.GetRawText())!;
            // Stored as an integer, matching the GetInt32 read of DiagramState in
            // ParseDiagramDetails.
            dataNode["DiagramState"] = (int)newState;

            using var content = new StringContent(dataNode.ToJsonString(), Encoding.UTF8, "application/json");
            using var putResponse = await client.PutAsync($"api/C4Diagrams/{diagramId}", content);
            putResponse.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Cancels any preview, resets the global bridge object so script calls no longer route to
        /// this instance, then releases the .NET reference.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            _previewCts?.Cancel();
            _previewCts?.Dispose();

            if (_dotNetRef != null)
            {
                try
                {
                    await JS.InvokeVoidAsync("eval", "window.gallerelC4ActionModal = null;");
                }
                catch (JSDisconnectedException)
                {
                    // Swallow - circuit already disconnected
                }
                // Released even when the script call threw JSDisconnectedException, so the
                // reference is disposed either way.
                _dotNetRef.Dispose();
                _dotNetRef = null;
            }
        }

        /// <summary>
        /// The children are drawn by helpers, each inside its own region, so their sequence numbers
        /// can start at 0 without clashing with the ones here. The layout is an outer modal div
        /// carrying the keyboard and click handlers, with the dialog and content inside it,
        /// followed by a separate backdrop div.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!_isVisible)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal show d-block c4-action-modal-active");
            builder.AddAttribute(2, "tabindex", "-1");
            builder.AddAttribute(3, "role", "dialog");
            builder.AddAttribute(4, "aria-labelledby", "c4ActionModalTitle");
            builder.AddAttribute(5, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleBackdropClick));

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "modal-dialog modal-lg modal-dialog-centered modal-dialog-scrollable");
            // Without this, every click inside the dialog, including its buttons, would bubble to
            // the outer div's onclick and close the modal.
            builder.AddEventStopPropagationAttribute(9, "onclick", true);

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "modal-content");

            builder.OpenRegion(12);
            RenderHeader(builder);
            builder.CloseRegion();

            builder.OpenRegion(13);
            RenderBody(builder);
            builder.CloseRegion();

            builder.OpenRegion(14);
            RenderFooter(builder);
            builder.CloseRegion();

            builder.CloseElement(); // modal-content
            builder.CloseElement(); // modal-dialog
            builder.CloseElement(); // modal

            // The backdrop is a sibling of the modal div and closes the modal on its own click.
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "modal-backdrop fade show");
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
            builder.CloseElement();
        }

        /// <summary>
        /// The type icon and screen-reader label come from C4DiagramTypeIcons, followed by the
        /// diagram name and a state badge built from the GetState helpers.
        /// </summary>
        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal-header py-2 align-items-center");

            builder.OpenElement(2, "h5");
            builder.AddAttribute(3, "class", "modal-title mb-0 d-flex align-items-center");
            builder.AddAttribute(4, "id", "c4ActionModalTitle");

            builder.OpenElement(5, "i");
            builder.AddAttribute(6, "class", $"far fa-fw {C4DiagramTypeIcons.GetIcon(_diagramType)} mr-1");
            builder.AddAttribute(7, "aria-hidden", "true");
            builder.CloseElement();

            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "sr-only");
            builder.AddContent(10, C4DiagramTypeIcons.GetAccessibleLabel(_diagramType));
            builder.CloseElement();

            // AddContent with a string renders it as encoded text, so the name cannot inject
            // markup.
            builder.AddContent(11, _diagramName);

            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", $"ml-2 {GetStateBadgeClass(_diagramState)}");
            builder.OpenElement(14, "i");
            builder.AddAttribute(15, "class", GetStateIcon(_diagramState));
            builder.AddAttribute(16, "aria-hidden", "true");
            builder.CloseElement();
            builder.AddContent(17, " ");
            builder.AddContent(18, GetStateLabel(_diagramState));
            builder.CloseElement(); // state badge

            builder.CloseElement(); // h5

            builder.OpenElement(19, "a");
            builder.AddAttribute(20, "class", "close ml-auto");
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
            builder.AddAttribute(22, "aria-label", "Close");
            builder.AddMarkupContent(23, "<i class=\"far fa-times\"></i>");
            builder.CloseElement();

            builder.CloseElement(); // modal-header
        }

        /// <summary>
        /// Shows exactly one view, in priority order: the spinner while loading, then a load error,
        /// then the preview, then the metadata.
        /// </summary>
        private void RenderBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal-body");

            if (_isLoading)
            {
                builder.AddMarkupContent(2,
                    "<div class=\"d-flex align-items-center justify-content-center py-5\">" +
                    "<div class=\"text-center text-muted\"><i class=\"far fa-spinner fa-spin fa-2x\"></i>" +
                    "<div class=\"mt-2\">Loading diagram details&hellip;</div></div></div>");
            }
            else if (_loadError != null)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "alert alert-danger");
                builder.AddAttribute(5, "role", "alert");
                builder.AddMarkupContent(6, "<i class=\"far fa-exclamation-triangle me-1\"></i> ");
                builder.AddContent(7, _loadError);
                builder.CloseElement();
            }
            else if (_isPreviewMode)
            {
                builder.OpenRegion(8);
                RenderPreview(builder);
                builder.CloseRegion();
            }
            else
            {
                builder.OpenRegion(9);
                RenderMetadata(builder);
                builder.CloseRegion();
            }

            builder.CloseElement(); // modal-body
        }

        /// <summary>
        /// A back button is drawn above an area that shows the spinner, the error fallback or the
        /// image, in that priority; when none applies the area stays empty.
        /// </summary>
        private void RenderPreview(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "c4-action-preview-container");
            builder.AddAttribute(2, "data-testid", "action-modal-preview");

            builder.OpenElement(3, "button");
            builder.AddAttribute(4, "type", "button");
            builder.AddAttribute(5, "class", "btn btn-sm btn-outline-secondary mb-3");
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExitPreview));
            builder.AddAttribute(7, "data-testid", "action-modal-back-btn");
            builder.AddMarkupContent(8, "<i class=\"far fa-fw fa-arrow-left\"></i> Back to details");
            builder.CloseElement();

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "c4-action-preview-area");

            if (_previewLoading)
            {
                builder.AddMarkupContent(11,
                    "<div class=\"c4-action-preview-loading\" data-testid=\"action-modal-preview-loading\">" +
                    "<i class=\"far fa-spinner fa-spin fa-2x\" aria-hidden=\"true\"></i>" +
                    "<div class=\"mt-2\">Generating preview&hellip;</div></div>");
            }
            else if (_previewError)
            {
                builder.AddMarkupContent(12,
                    "<div class=\"c4-action-preview-fallback\" data-testid=\"action-modal-preview-error\">" +
                    "<i class=\"far fa-fw fa-exclamation-circle\"></i> Preview not available</div>");
            }
            else if (_previewSvgDataUri != null)
            {
                builder.OpenElement(13, "img");
                builder.AddAttribute(14, "src", _previewSvgDataUri);
                builder.AddAttribute(15, "alt", $"Preview of {_diagramName}");
                builder.AddAttribute(16, "class", "c4-action-preview-img");
                builder.AddAttribute(17, "data-testid", "action-modal-preview-img");
                builder.CloseElement();
            }

            builder.CloseElement(); // preview area
            builder.CloseElement(); // preview container
        }

        /// <summary>
        /// Created and Modified always appear; Owner appears only when an OwnerId was present, and
        /// Scope only when ScopeEntityType was present. For example, type 2 with name "Billing"
        /// gives "Service: Billing".
        /// </summary>
        private void RenderMetadata(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "data-testid", "action-modal-metadata");

            if (!string.IsNullOrWhiteSpace(_description))
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "c4-action-meta-section");
                builder.AddMarkupContent(4, "<i class=\"far fa-fw fa-quote-right text-muted\"></i> ");
                builder.OpenElement(5, "span");
                builder.AddContent(6, _description);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "c4-action-meta-grid");

            RenderMetaItem(builder, 9, "Created", FormatDate(_created));
            RenderMetaItem(builder, 10, "Modified", FormatDate(_changed));

            if (!string.IsNullOrWhiteSpace(_ownerDisplayName))
            {
                RenderMetaItem(builder, 11, "Owner", _ownerDisplayName);
            }

            if (_scopeEntityType.HasValue)
            {
                var scopeText = GetScopeEntityTypeName(_scopeEntityType.Value);
                if (!string.IsNullOrWhiteSpace(_scopeEntityName))
                {
                    scopeText += ": " + _scopeEntityName;
                }
                RenderMetaItem(builder, 12, "Scope", scopeText);
            }

            builder.CloseElement(); // meta grid

            // The tags section is left out entirely when the list is empty.
            if (_articleTags.Count > 0)
            {
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "c4-action-meta-section");
                builder.AddAttribute(15, "data-testid", "action-modal-tags");
                builder.AddMarkupContent(16, "<span class=\"c4-action-meta-label d-block mb-1\">Tags</span>");
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "d-flex flex-wrap gap-1");
                foreach (var tag in _articleTags)
                {
                    builder.OpenElement(19, "span");
                    builder.AddAttribute(20, "class", "badge badge-info");
                    builder.AddContent(21, tag);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            if (_customMetaDatas.Count > 0)
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "c4-action-meta-section");
                builder.AddAttribute(24, "data-testid", "action-modal-custom-metadata");
                builder.AddMarkupContent(25, "<span class=\"c4-action-meta-label d-block mb-1\">Custom Metadata</span>");
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "c4-action-meta-grid");
                foreach (var (name, value) in _customMetaDatas)
                {
                    // Every item uses region sequence 28; the items are told apart by position,
                    // and each region restarts its inner numbering.
                    RenderMetaItem(builder, 28, name, value);
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement(); // metadata
        }

        /// <summary>
        /// The region lets callers pass a single outer sequence number while the inner elements use
        /// fixed numbers from 0 to 7.
        /// </summary>
        private static void RenderMetaItem(RenderTreeBuilder builder, int sequence, string label, string value)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "c4-action-meta-item");
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "c4-action-meta-label");
            builder.AddContent(4, label);
            builder.CloseElement();
            builder.AddContent(5, " ");
            builder.OpenElement(6, "span");
            builder.AddContent(7, value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The footer holds the action strip, an optional lifecycle error and a Close button.
        /// </summary>
        private void RenderFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal-footer justify-content-between align-items-center");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "c4-action-strip");
            builder.AddAttribute(4, "data-testid", "action-modal-action-strip");
            foreach (var action in _actions)
            {
                // Every action uses sequence 5; the region keeps each action's inner sequence
                // numbers separate.
                builder.OpenRegion(5);
                RenderAction(builder, action);
                builder.CloseRegion();
            }
            builder.CloseElement(); // action strip

            if (_lifecycleError != null)
            {
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "c4-lifecycle-error");
                builder.AddAttribute(8, "data-testid", "lifecycle-error");
                builder.AddMarkupContent(9, "<i class=\"far fa-exclamation-triangle\"></i> ");
                builder.AddContent(10, _lifecycleError);
                builder.CloseElement();
            }

            builder.OpenElement(11, "button");
            builder.AddAttribute(12, "type", "button");
            builder.AddAttribute(13, "class", "btn btn-secondary btn-sm");
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
            builder.AddMarkupContent(15, "<i class=\"far fa-fw fa-times\"></i> Close");
            builder.CloseElement();

            builder.CloseElement(); // modal-footer
        }

        /// <summary>
        /// Test id example: "View" gives "action-view". Lifecycle buttons use their key instead,
        /// such as "action-lifecycle-archive".
        /// </summary>
        private void RenderAction(RenderTreeBuilder builder, ActionDescriptor action)
        {
            var testId = "action-" + action.Label.ToLowerInvariant();

            switch (action.Kind)
            {
                case ActionKind.NewTab:
                    builder.OpenElement(0, "a");
                    builder.AddAttribute(1, "class", "btn btn-sm btn-outline-primary");
                    builder.AddAttribute(2, "href", action.Url);
                    builder.AddAttribute(3, "target", "_blank");
                    builder.AddAttribute(4, "rel", "noopener noreferrer");
                    builder.AddAttribute(5, "data-testid", testId);
                    RenderActionLabel(builder, 6, action);
                    builder.CloseElement();
                    break;

                case ActionKind.InlineAction:
                    builder.OpenElement(7, "button");
                    builder.AddAttribute(8, "type", "button");
                    builder.AddAttribute(9, "class", "btn btn-sm " + (action.IsActive ? "btn-primary" : "btn-outline-primary"));
                    // Handler is set only on the Preview descriptor, which is the one InlineAction
                    // that BuildActions creates.
                    builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => action.Handler!.Invoke()));
                    builder.AddAttribute(11, "data-testid", testId);
                    RenderActionLabel(builder, 12, action);
                    builder.CloseElement();
                    break;

                case ActionKind.LifecycleAction:
                    builder.OpenElement(13, "div");
                    builder.AddAttribute(14, "class", "c4-lifecycle-btn-wrapper");

                    builder.OpenElement(15, "button");
                    builder.AddAttribute(16, "type", "button");
                    builder.AddAttribute(17, "class", "btn btn-sm " + (action.ButtonClass ?? "btn-outline-primary"));
                    // Actions without a Tooltip pass null, and Blazor omits an attribute whose
                    // value is null.
                    builder.AddAttribute(18, "title", action.Tooltip);
                    // Blazor renders a boolean attribute only while it is true, so the button
                    // becomes clickable again once _lifecycleLoading clears.
                    builder.AddAttribute(19, "disabled", _lifecycleLoading);
                    builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowModalConfirmation(action.LifecycleKey!)));
                    builder.AddAttribute(21, "data-testid", "action-lifecycle-" + action.LifecycleKey);
                    RenderActionLabel(builder, 22, action);
                    builder.CloseElement();

                    // Only the action whose key equals _modalConfirmingAction draws the popover
                    // below its button; the text falls back to "Are you sure?" when ConfirmText is
                    // absent.
                    if (_modalConfirmingAction == action.LifecycleKey)
                    {
                        builder.OpenElement(23, "div");
                        builder.AddAttribute(24, "class", "c4-confirm-popover");
                        builder.AddAttribute(25, "data-testid", "confirm-popover-" + action.LifecycleKey);

                        builder.OpenElement(26, "div");
                        builder.AddAttribute(27, "class", "c4-confirm-text");
                        builder.AddContent(28, action.ConfirmText ?? "Are you sure?");
                        builder.CloseElement();

                        builder.OpenElement(29, "div");
                        builder.AddAttribute(30, "class", "c4-confirm-actions");

                        builder.OpenElement(31, "button");
                        builder.AddAttribute(32, "class", "btn btn-sm " + (action.ConfirmButtonClass ?? "btn-primary"));
                        builder.AddAttribute(33, "disabled", _lifecycleLoading);
                        builder.AddAttribute(34, "data-testid", "confirm-btn");
                        // Confirm sends the lifecycle request for this action's key, whereas
                        // Cancel only hides the popover.
                        builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ExecuteModalLifecycleAsync(action.LifecycleKey!)));
                        if (_lifecycleLoading)
                        {
                            builder.AddMarkupContent(36, "<i class=\"far fa-spinner fa-spin\"></i>");
                        }
                        builder.AddContent(37, " Confirm");
                        builder.CloseElement();

                        builder.OpenElement(38, "button");
                        builder.AddAttribute(39, "class", "btn btn-sm btn-secondary");
                        builder.AddAttribute(40, "disabled", _lifecycleLoading);
                        builder.AddAttribute(41, "data-testid", "cancel-confirm-btn");
                        builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DismissModalConfirmation));
                        builder.AddContent(43, "Cancel");
                        builder.CloseElement();

                        builder.CloseElement(); // confirm actions
                        builder.CloseElement(); // confirm popover
                    }

                    builder.CloseElement(); // wrapper
                    break;
            }
        }

        /// <summary>
        /// Draws the icon, a space and the label inside a region tied to the caller's sequence
        /// number.
        /// </summary>
        private static void RenderActionLabel(RenderTreeBuilder builder, int sequence, ActionDescriptor action)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "i");
            builder.AddAttribute(1, "class", action.IconClass);
            builder.CloseElement();
            builder.AddContent(2, " ");
            builder.AddContent(3, action.Label);
            builder.CloseRegion();
        }
    }
}
