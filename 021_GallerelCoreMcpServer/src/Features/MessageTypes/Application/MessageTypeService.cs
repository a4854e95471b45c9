/*
 * Reads message types through precompiled EF Core queries: paged list, paged name search and
 * lookup by name. Each call opens its own context from the factory, runs one query, and disposes
 * the context on return; blank names or terms short-circuit before any context is created.
 */
using Microsoft.EntityFrameworkCore;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Common;

namespace Gallerel.Core.McpServer.Features.MessageTypes.Application;

internal sealed class MessageTypeService : IMessageTypeService
{
    private readonly IDbContextFactory<Data.AppDbContext> _factory;

    public MessageTypeService(IDbContextFactory<Data.AppDbContext> factory)
    {
        _factory = factory;
    }

    public async Task<IReadOnlyList<MessageTypeDto>> ListAsync(int take, int skip, CancellationToken ct = default)
    {
        (take, skip) = PagingHelper.Normalize(take, skip);

        await using var db = await _factory.CreateDbContextAsync(ct);
        // The compiled query takes no token and runs synchronously, so this is the last point at
        // which cancellation is observed.
        ct.ThrowIfCancellationRequested();

        var result = MessageTypeCompiledQueries.ListPaged(db, skip, take);
        // ToList materializes the rows before await using disposes the context.
        return result.ToList();
    }

    public async Task<IReadOnlyList<MessageTypeDto>> SearchByNameAsync(string term, int take, int skip, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(term))
            return Array.Empty<MessageTypeDto>();

        term = term.Trim();
        (take, skip) = PagingHelper.Normalize(take, skip);

        await using var db = await _factory.CreateDbContextAsync(ct);
        ct.ThrowIfCancellationRequested();

        var result = MessageTypeCompiledQueries.SearchByName(db, term, skip, take);
        return result.ToList();
    }

    public async Task<MessageTypeDto?> GetByNameAsync(string name, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(name))
            return null;

        name = name.Trim();

        await using var db = await _factory.CreateDbContextAsync(ct);
        return MessageTypeCompiledQueries.GetByName(db, name);
    }
}
