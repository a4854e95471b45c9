/*
 * Reads applications from the database, opening a fresh DbContext from the factory for each call
 * and disposing it when the method returns. Paged calls normalize take and skip through
 * PagingHelper, then copy the compiled-query rows into a list. Name lookups trim their input
 * first. A blank name or term returns an empty list or null without touching the database.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Common;
using Gallerel.Core.McpServer.Data;
using Gallerel.Core.McpServer.Data.Entities.Scaffolded;

namespace Gallerel.Core.McpServer.Features.Applications.Application;

internal sealed class ApplicationService(
    IDbContextFactory<AppDbContext> factory) : IApplicationService
{
    public async Task<IReadOnlyList<ApplicationDto>> ListAsync(int take, int skip, CancellationToken ct = default)
    {
        (take, skip) = PagingHelper.Normalize(take, skip);
        await using var db = await factory.CreateDbContextAsync(ct);
        // The compiled query gets no token, so this is the last place cancellation is observed
        // before rows are read.
        ct.ThrowIfCancellationRequested();
        // The compiled query takes skip before take, the reverse of this method's parameter order.
        return [.. ApplicationCompiledQueries.ListPaged(db, skip, take)];
    }

    public async Task<IReadOnlyList<ApplicationDto>> SearchByNameAsync(string term, int take, int skip, CancellationToken ct = default)
    {
        // A null, empty or whitespace-only term matches nothing, so no context is opened.
        if (string.IsNullOrWhiteSpace(term))
        {
            return [];
        }

        // Trimming makes "  foo " search the same as "foo".
        term = term.Trim();
        (take, skip) = PagingHelper.Normalize(take, skip);
        await using var db = await factory.CreateDbContextAsync(ct);
        ct.ThrowIfCancellationRequested();
        return [.. ApplicationCompiledQueries.SearchByName(db, term, skip, take)];
    }

    public async Task<ApplicationDto> GetByNameAsync(string name, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return null;
        }

        // Trimming lets " Foo " match a stored "Foo". Here the token reaches only context
        // creation.
        name = name.Trim();
        await using var db = await factory.CreateDbContextAsync(ct);
        return ApplicationCompiledQueries.GetByName(db, name);
    }

    public async Task<ApplicationWithResourcesDto> GetWithResourcesAsync(string name, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return null;
        }

        name = name.Trim();
        await using var db = await factory.CreateDbContextAsync(ct);

        // A null IsDeleted counts as not deleted, for both the application and its resources. The
        // query projects into an anonymous type so the record can be built after the query runs.
        // With duplicate names, the lowest id wins.
        var result = await db.Applications
            .Where(a => (a.IsDeleted == null || !a.IsDeleted.Value) && a.Name == name)
            .OrderBy(a => a.ApplicationId)
            .Select(a => new
            {
                a.ApplicationId,
                a.Name,
                a.Description,
                a.Created,
                Resources = a.Resources
                    .Where(r => r.IsDeleted == null || !r.IsDeleted.Value)
                    .Select(r => new ApplicationResourceSummaryDto(r.ResourceId, r.Name, r.StatusCode))
                    .ToList()
            })
            .FirstOrDefaultAsync(ct);

        // FirstOrDefaultAsync yields null when no live application has this name; otherwise the
        // record takes the already-filtered resource list.
        return result is null ? null : new ApplicationWithResourcesDto(
            result.ApplicationId,
            result.Name,
            result.Description,
            result.Created,
            result.Resources);
    }
}
