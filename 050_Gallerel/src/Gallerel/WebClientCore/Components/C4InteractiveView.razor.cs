/*
 * Hosts the interactive C4 view and lets browser script drive it. After the first render it
 * creates a .NET object reference and hands it to the JS function registerInteractiveViewBridge,
 * so script can call ShowFromJsAsync and HideFromJsAsync. Show parses a JSON payload into a name
 * and three counts and marks the view as loaded. Hide clears that flag. Each call triggers a
 * re-render, and the root div shows a spinner until a payload arrives. Disposal unregisters the
 * bridge first and then releases the reference.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.WebClientCore.Components
{
    /// <summary>
    /// Renders the interactive C4 diagram view host container and exposes a JS-invokable
    /// bridge so the diagram page can show or reset the view.
    /// </summary>
    public class C4InteractiveView : ComponentBase, IAsyncDisposable
    {
        [Inject]
        private IJSRuntime JS { get; set; } = default!;

        private DotNetObjectReference<C4InteractiveView>? _dotNetRef;

        /// <inheritdoc />
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Registering only on the first render gives script a single reference for the
            // component's lifetime.
            if (firstRender)
            {
                _dotNetRef = DotNetObjectReference.Create(this);
                await JS.InvokeVoidAsync("registerInteractiveViewBridge", _dotNetRef);
            }
        }

        private string _diagramName = string.Empty;
        private bool _hasPayload;
        private int _nodeCount;
        private int _boundaryCount;
        private int _connectorCount;

        /// <summary>
        /// JS-invokable entry point: receives a JSON payload of diagram properties.
        /// </summary>
        [JSInvokable]
        public Task ShowFromJsAsync(string payloadJson)
        {
            // The using releases the document's pooled buffers once values are copied out;
            // malformed JSON throws back to the script caller.
            using var doc = JsonDocument.Parse(payloadJson);
            var root = doc.RootElement;
            // A missing Name or a JSON null both yield an empty string.
            _diagramName = root.TryGetProperty("Name", out var n) ? n.GetString() ?? string.Empty : string.Empty;
            // An explicit count wins over array length: {"Nodes":[a,b,c]} without NodeCount gives
            // 3, and neither property gives 0.
            _nodeCount = root.TryGetProperty("NodeCount", out var nc) ? nc.GetInt32() : 
                         root.TryGetProperty("Nodes",     out var nodes) ? nodes.GetArrayLength() : 0;
            _boundaryCount = root.TryGetProperty("BoundaryCount", out var bc) ? bc.GetInt32() :
                             root.TryGetProperty("Boundaries",   out var bds) ? bds.GetArrayLength() : 0;
            _connectorCount = root.TryGetProperty("ConnectorCount", out var cc) ? cc.GetInt32() :
                              root.TryGetProperty("Connectors",     out var conns) ? conns.GetArrayLength() : 0;
            _hasPayload = true;
            // Calls arriving from script do not re-render on their own, so a render is requested
            // explicitly.
            StateHasChanged();
            return Task.CompletedTask;
        }

        /// <summary>
        /// JS-invokable entry point allowing the diagram view page to reset the interactive
        /// view to its waiting state.
        /// </summary>
        [JSInvokable]
        public Task HideFromJsAsync()
        {
            // Only the flag is reset; the stored name and counts are kept.
            _hasPayload = false;
            StateHasChanged();
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public async ValueTask DisposeAsync()
        {
            try
            {
                await JS.InvokeVoidAsync("unregisterInteractiveViewBridge");
            }
            catch (JSDisconnectedException)
            {
                // Browser already navigated away; expected during teardown.
            }

            // The reference is released after unregistering; it is null if the first render never
            // happened.
            _dotNetRef?.Dispose();
        }

        /// <inheritdoc />
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", "c4-interactive-view-root");
            builder.AddAttribute(2, "data-testid", "interactive-view-component");
            // Once a payload is present, the root div renders with no children.
            if (!_hasPayload)
            {
                builder.AddMarkupContent(3, "<div class=\"d-flex align-items-center justify-content-center py-5\" style=\"min-height: calc(100vh - 320px);\"><div class=\"text-center text-muted\"><i class=\"far fa-spinner fa-spin fa-2x\"></i>\r\n                <div class=\"mt-2\">Preparing interactive view&hellip;</div></div></div>");
            }
            builder.CloseElement();
        }
    }
}
