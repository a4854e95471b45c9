/*
 * Declares extraction of the BizTalk environment model for one log agent value, with optional
 * extra names to redact.
 */
using Gallerel.Libraries.Core.BizTalk.Articles;

namespace Gallerel.WebAPICore.Services.BizTalkArticles;

/// <summary>
/// Extracts the BizTalk environment model of a monitored environment.
/// </summary>
public interface IBizTalkArticleExtractionService
{
    Task<BizTalkEnvironmentModel> ExtractAsync(
        long logAgentValueId,
        IReadOnlyCollection<string>? extraRedactionNames = null,
        CancellationToken ct = default);
}
