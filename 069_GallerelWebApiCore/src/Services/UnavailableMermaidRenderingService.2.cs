/*
 * Implements IMermaidRenderingService without rendering anything. Both render methods throw
 * NotSupportedException with one shared message. Dispose does nothing because no resources are
 * held.
 */
using Gallerel.Libraries.Core.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.WebAPICore.Services;

/// <summary>
/// Registered when no real Mermaid renderer is wired into this Web API host.
/// </summary>
public sealed class UnavailableMermaidRenderingService : IMermaidRenderingService, IDisposable
{
	/// <summary>
	/// Internal so code in the same assembly can reuse or match the exact message.
	/// </summary>
	internal const string UnavailableMessage = "Server-side Mermaid rendering is unavailable in this Web API instance. C4 SVG/PNG export requires a registered IMermaidRenderingService implementation.";

	public Task<byte[]> RenderToSvgAsync(string mermaidMarkup, CancellationToken cancellationToken = default)
	{
		// The exception is thrown during the call itself, not stored in a faulted Task, so it
		// surfaces before any await completes.
		throw new NotSupportedException(UnavailableMessage);
	}

	public Task<byte[]> RenderToPngAsync(string mermaidMarkup, CancellationToken cancellationToken = default)
	{
		throw new NotSupportedException(UnavailableMessage);
	}

	public void Dispose()
	{
	}
}
