/*
 * Stands in as the Mermaid rendering service when no renderer is registered: both render methods
 * throw NotSupportedException with one shared message, and Dispose does nothing.
 */
using Gallerel.Libraries.Core.Interfaces;

namespace Gallerel.WebAPICore.Services;

/// <summary>
/// Default IMermaidRenderingService for the ASP.NET Core Web API.
///
/// <para>Server-side Mermaid rendering is not available on this instance. Any SVG/PNG
/// request fails loudly with <see cref="System.NotSupportedException"/>.</para>
/// </summary>
public sealed class UnavailableMermaidRenderingService : IMermaidRenderingService
{
    /// <summary>
    /// Internal, so other code in this assembly can reuse or match the exact message text.
    /// </summary>
    internal const string UnavailableMessage =
        "Server-side Mermaid rendering is unavailable in this Web API instance. "
        + "C4 SVG/PNG export requires a registered IMermaidRenderingService implementation.";

    /// <summary>
    /// The method is not async, so the exception is thrown by the call itself rather than returned
    /// as a faulted task.
    /// </summary>
    public Task<byte[]> RenderToSvgAsync(string mermaidMarkup, CancellationToken cancellationToken = default)
        => throw new NotSupportedException(UnavailableMessage);

    public Task<byte[]> RenderToPngAsync(string mermaidMarkup, CancellationToken cancellationToken = default)
        => throw new NotSupportedException(UnavailableMessage);

    // No process or resource is held, so disposal is a no-op.
    public void Dispose()
    {
    }
}
