using Microsoft.EntityFrameworkCore;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Common;
using Gallerel.Core.McpServer.Data;

namespace Gallerel.Core.McpServer.Features.LogViews.Application;

internal sealed class LogViewService : ILogViewService
{
    private readonly IDbContextFactory<AppDbContext> _factory;

    public LogViewService(IDbContextFactory<AppDbContext> factory)
    {
        _factory = factory;
    }

    /// <summary>
    /// Each call opens and disposes its own context from the factory.
    /// </summary>
    public async Task<IReadOnlyList<LogViewDto>> ListAsync(int take, int skip, CancellationToken ct = default)
    {
        (take, skip) = PagingHelper.Normalize(take, skip);

        await using var dbContext = await _factory.CreateDbContextAsync(ct);
        // Checked after the context exists, so a cancelled call runs no query.
        ct.ThrowIfCancellationRequested();

        // ToList runs the compiled query now, before the context is disposed.
        return LogViewCompiledQueries.ListPaged(dbContext, skip, take).ToList();
    }

    public async Task<IReadOnlyList<LogViewDto>> SearchByNameAsync(
        string term, int take, int skip, CancellationToken ct = default)
    {
        // A blank term returns nothing rather than matching every view.
        if (string.IsNullOrWhiteSpace(term))
        {
            return [];
        }

        // Trimmed only after the blank check, so the query never sees surrounding spaces.
        term = term.Trim();

        (take, skip) = PagingHelper.Normalize(take, skip);

        await using var dbContext = await _factory.CreateDbContextAsync(ct);
        ct.ThrowIfCancellationRequested();

        return LogViewCompiledQueries.SearchByName(dbContext, term, skip, take).ToList();
    }

    public async Task<LogViewDto?> GetByNameAsync(string name, CancellationToken ct = default)
    {
        // A blank name means not found, without touching the database.
        if (string.IsNullOrWhiteSpace(name))
        {
            return null;
        }

        name = name.Trim();

        await using var dbContext = await _factory.CreateDbContextAsync(ct);
        return LogViewCompiledQueries.GetByName(dbContext, name);
    }
}
