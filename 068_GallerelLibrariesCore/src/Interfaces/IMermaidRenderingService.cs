using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core.Interfaces;

/// <summary>
/// Renders Mermaid markup (classDiagram / flowchart) to SVG or PNG using the embedded Microsoft ClearScript
/// V8 engine. The V8 runtime is non-reentrant, so implementations must serialize calls behind an
/// internal semaphore (cap concurrency at <see cref="MermaidRenderingOptions.MaxConcurrentRenders"/>).
/// </summary>
public interface IMermaidRenderingService : IDisposable
{
    /// <summary>
    /// Parses and renders the supplied Mermaid markup to SVG bytes (UTF-8). Throws
    /// <see cref="MermaidRenderException"/> on parse error or timeout.
    /// </summary>
    Task<byte[]> RenderToSvgAsync(string mermaidMarkup, CancellationToken cancellationToken = default);

    /// <summary>
    /// Parses the markup, renders to SVG, then rasterizes to PNG via SkiaSharp. Throws
    /// <see cref="MermaidRenderException"/> on parse error or timeout.
    /// </summary>
    Task<byte[]> RenderToPngAsync(string mermaidMarkup, CancellationToken cancellationToken = default);
}
