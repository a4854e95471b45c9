using Gallerel.Libraries.Core.BizTalk.Articles;

using Gallerel.Libraries.Model.Config;

using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services.BizTalkArticles;

/// <summary>
/// Fetches each staged orchestration's design and tags the design images.
/// </summary>
public interface IBizTalkOrchestrationDesignService
{
    /// <summary>
    /// Fetches one design per distinct orchestration block.
    /// </summary>
    Task<Dictionary<string, BizTalkOrchestrationDesignOutcome>> FetchAsync(
        BizTalkArticleRunContext context,
        BizTalkEnvironmentModel model,
        IReadOnlyList<BizTalkPlannedDocument> orchestrationBlocks,
        IReadOnlyDictionary<string, Article> existing,
        BizTalkArticleGenerationRequest request,
        BizTalkRunTopology topology,
        CancellationToken ct = default);

    /// <summary>
    /// Patches the staged orchestration articles from the fetched outcomes.
    /// </summary>
    Task<List<string>> TagImagesAsync(
        IReadOnlyDictionary<string, BizTalkOrchestrationDesignOutcome> outcomes,
        IReadOnlyDictionary<string, Article> existing,
        IReadOnlyCollection<string> runTags,
        Guid correlationId,
        CancellationToken ct = default);
}
