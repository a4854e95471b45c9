/*
 * Declares the lookups of the per-system documents panel, from one system's context to the
 * application systems of a log agent value.
 */
namespace Gallerel.WebAPICore.Services.BizTalkArticles;

using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.Core.BizTalk.Articles;

using Gallerel.WebApiCore.ApiControllers.Dtos;

/// <summary>
/// The lookups the per-system documents panel needs.
/// </summary>
public interface IBizTalkSystemArticleService
{
    /// <summary>
    /// The system's own article context.
    /// </summary>
    Task<BizTalkSystemArticleContextDto?> GetContextAsync(int systemId, CancellationToken ct = default);

    /// <summary>
    /// Of the given systems, the ids that have an application.
    /// </summary>
    Task<List<int>> GetSystemIdsWithApplicationAsync(
        IEnumerable<int> systemIds,
        CancellationToken ct = default);
    /// <summary>
    /// Unlike the other two members, this one is synchronous and is keyed by log agent value rather
    /// than by system id.
    /// </summary>
    List<BizTalkApplicationSystemDto> GetApplicationSystems(long logAgentValueId);
}
