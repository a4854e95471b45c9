/*
 * Declares article generation settings: a per-run article cap, the settings of one log agent
 * value, and a profile article with a string, resolved from a kind and an optional requested id.
 */
using Gallerel.Libraries.Model.Config;

using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services.BizTalkArticles;

/// <summary>
/// Settings of the BizTalk article generation.
/// </summary>
public interface IBizTalkArticleGenerationSettingsService
{
    int GetMaxArticlesPerRun();

    Task<BizTalkArticleGenerationSettingsDto> GetSettingsAsync(long logAgentValueId, CancellationToken ct = default);

    (Article Article, string? FailureReason) ResolveProfile(string profileKind, int? requestedProfileId);
}
