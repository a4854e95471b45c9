/*
 * Declares three steps for BizTalk documentation articles: synchronous validation of a generation
 * request, a preview from its own request type, and generation within a run context.
 */
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services.BizTalkArticles;

/// <summary>
/// Validates, previews and generates BizTalk documentation articles.
/// </summary>
public interface IBizTalkArticleGenerationService
{
    string? Validate(BizTalkArticleGenerationRequest request);

    Task<BizTalkArticleRunResultDto> PreviewAsync(BizTalkArticlePreviewRequest request, CancellationToken ct = default);

    Task<BizTalkArticleRunResultDto> GenerateAsync(
        BizTalkArticleRunContext context,
        BizTalkArticleGenerationRequest request,
        CancellationToken ct = default);
}
