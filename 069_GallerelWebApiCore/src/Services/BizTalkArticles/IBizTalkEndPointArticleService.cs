using Microsoft.AspNetCore.Mvc;

namespace Gallerel.WebAPICore.Services.BizTalkArticles;

/// <summary>
/// The lookups the per-endpoint article panel needs.
/// </summary>
public interface IBizTalkEndPointArticleService
{
    /// <summary>Context for one endpoint.</summary>
    /// <param name="endPointId">The monitored endpoint to read context for.</param>
    /// <param name="ct">Cancellation.</param>
    Task<BizTalkEndPointArticleContextDto?> GetContextAsync(int endPointId, CancellationToken ct = default);
}
