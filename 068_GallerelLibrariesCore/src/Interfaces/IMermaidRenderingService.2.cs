namespace Gallerel.Libraries.Core.Interfaces;

/// <summary>
/// Service for rendering Mermaid diagram markup to SVG/PNG images.
/// </summary>
public interface IMermaidRenderingService : IDisposable
{
    /// <summary>
    /// Renders Mermaid markup to SVG format.
    /// </summary>
    /// <param name="mermaidMarkup">The Mermaid diagram markup to render.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>SVG image bytes.</returns>
    Task<byte[]> RenderToSvgAsync(string mermaidMarkup, CancellationToken cancellationToken = default);

    /// <summary>
    /// Renders Mermaid markup to PNG format.
    /// </summary>
    /// <param name="mermaidMarkup">The Mermaid diagram markup to render.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>PNG image bytes.</returns>
    Task<byte[]> RenderToPngAsync(string mermaidMarkup, CancellationToken cancellationToken = default);
}
