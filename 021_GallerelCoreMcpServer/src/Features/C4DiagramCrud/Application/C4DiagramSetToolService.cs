/*
 * Implements list, get, create, update and delete for C4 diagram sets by calling the C4DiagramSets
 * data-access class directly, generating a new sequential GUID for every write.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.Core.McpServer.Features.C4DiagramCrud.Application;

/// <summary>
/// Tool service for C4 diagram set CRUD operations.
/// </summary>
internal sealed class C4DiagramSetToolService : IC4DiagramSetToolService
{
    private readonly Gallerel.Libraries.DAL.Config.C4DiagramSets _dal;

    public C4DiagramSetToolService(Gallerel.Libraries.DAL.Config.C4DiagramSets dal)
    {
        _dal = dal;
    }

    public async Task<IReadOnlyList<C4DiagramSetModel>> ListSetsAsync(
        string? filter,
        int take,
        int skip,
        CancellationToken ct)
    {
        // Clamp to bounded defaults regardless of what the caller supplied.
        take = Math.Clamp(take, 1, 200);
        // Negative skips become 0; take is already limited to 1–200 above.
        skip = Math.Max(skip, 0);

        // Converts the offset to a 1-based page, rounding down. For example, skip 45 with take 20
        // gives page 3, so an offset that is not a multiple of take snaps back to the start of its
        // page.
        var page = (skip / take) + 1;
        // A null filter becomes an empty string, and results are always ordered by Name.
        return await _dal.SelectAllAsync(take, page, filter ?? "", "Name ASC", null);
    }

    public async Task<C4DiagramSetModel?> GetSetAsync(int setId, CancellationToken ct)
    {
        return await _dal.SelectByIdAsync(setId);
    }

    public async Task<C4DiagramSetModel> CreateSetAsync(string name, string description, CancellationToken ct)
    {
        var model = new C4DiagramSetModel
        {
            Name = name,
            Description = description,
        };

        return await _dal.InsertAsync(model, SequentialGuid.NewSequentialGuid());
    }

    public async Task<C4DiagramSetModel?> UpdateSetAsync(int setId, string name, string description, CancellationToken ct)
    {
        // Loads the full row first so only Name and Description change; a null result means no
        // such set, and nothing is written.
        var existing = await _dal.SelectByIdAsync(setId);
        if (existing is null)
            return null;

        existing.Name = name;
        existing.Description = description;

        return await _dal.UpdateAsync(existing, SequentialGuid.NewSequentialGuid());
    }

    public async Task DeleteSetAsync(int setId, CancellationToken ct)
    {
        // There is no existence check, so the delete is sent even for an unknown id.
        await _dal.DeleteAsync(setId, SequentialGuid.NewSequentialGuid());
    }
}
