/*
 * Declares the internal service for C4 diagram sets: list, get, create, update and delete. Unlike
 * the diagram service, every method requires an explicit CancellationToken. Set methods return a
 * typed C4DiagramSetModel rather than an untyped object.
 */
using System.ComponentModel;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Core.McpServer.Features.C4DiagramCrud.Application;

[Description("Application service for C4 diagram set tools (list, get, create, update, delete).")]
internal interface IC4DiagramSetToolService
{
    /// <summary>
    /// The filter is nullable, while take and skip are plain ints that each caller must pass.
    /// </summary>
    [Description("List C4 diagram sets with optional filtering and paging.")]
    Task<IReadOnlyList<C4DiagramSetModel>> ListSetsAsync(
        [Description("Case-insensitive substring filter against name/description.")] string? filter,
        [Description("Take (default 50).")] int take,
        [Description("Skip (default 0).")] int skip,
        CancellationToken ct);

    [Description("Get one C4 diagram set by id.")]
    Task<C4DiagramSetModel> GetSetAsync(
        [Description("Set id.")] int setId,
        CancellationToken ct);

    [Description("Create a C4 diagram set.")]
    Task<C4DiagramSetModel> CreateSetAsync(
        [Description("Set name.")] string name,
        [Description("Optional description.")] string? description,
        CancellationToken ct);

    /// <summary>
    /// Returns the set model as it stands after the update, so callers need not call GetSetAsync
    /// again.
    /// </summary>
    [Description("Update a C4 diagram set.")]
    Task<C4DiagramSetModel> UpdateSetAsync(
        [Description("Set id.")] int setId,
        [Description("Name; null = keep.")] string? name,
        [Description("Description; null or empty = keep.")] string? description,
        CancellationToken ct);

    /// <summary>
    /// Completes with no payload, so no result value reports whether a set was found.
    /// </summary>
    [Description("Delete a C4 diagram set.")]
    Task DeleteSetAsync(
        [Description("Set id.")] int setId,
        CancellationToken ct);
}
