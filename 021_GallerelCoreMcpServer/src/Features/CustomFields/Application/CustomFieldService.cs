/*
 * Reads custom field records, with each method opening its own AppDbContext from the factory and
 * running a precompiled query from CustomFieldCompiledQueries. Paging values go through
 * PagingHelper.Normalize first. A blank search term or name returns an empty list or null without
 * touching the database, and other inputs are trimmed before use. Results are materialized with
 * ToList while the context is still open, because it is disposed as each method returns.
 */
using Microsoft.EntityFrameworkCore;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Data;
using Gallerel.Core.McpServer.Common;

namespace Gallerel.Core.McpServer.Features.CustomFields.Application
{
    internal sealed class CustomFieldService : ICustomFieldService
    {
        private readonly IDbContextFactory<AppDbContext> _factory;

        public CustomFieldService(IDbContextFactory<AppDbContext> factory) =>
            _factory = factory;

        // -------------------------------------------------- List
        public async Task<IReadOnlyList<CustomFieldDto>> ListAsync(
            int take, int skip, CancellationToken ct = default)
        {
            (take, skip) = PagingHelper.Normalize(take, skip);

            // A new context per call means calls share no state; await using disposes it only
            // after ToList has built the results.
            await using var db = await _factory.CreateDbContextAsync(ct);
            // The compiled query call takes no token, so cancellation is checked once here before
            // the synchronous query runs.
            ct.ThrowIfCancellationRequested();

            // PERF: Compiled query avoids per-call expression tree translation overhead.
            // See CustomFieldCompiledQueries.cs for details.
            return CustomFieldCompiledQueries.ListPaged(db, skip, take).ToList();
        }

        // -------------------------------------------------- Search
        public async Task<IReadOnlyList<CustomFieldDto>> SearchByNameAsync(
            string term, int take, int skip, CancellationToken ct = default)
        {
            // A blank term returns an empty list rather than throwing, and no context is created.
            if (string.IsNullOrWhiteSpace(term))
                return Array.Empty<CustomFieldDto>();

            // Trimming keeps surrounding spaces in the term out of the search.
            term = term.Trim();

            (take, skip) = PagingHelper.Normalize(take, skip);

            await using var db = await _factory.CreateDbContextAsync(ct);
            ct.ThrowIfCancellationRequested();

            // PERF: Compiled query avoids per-call expression tree translation overhead.
            // See CustomFieldCompiledQueries.cs for details.
            return CustomFieldCompiledQueries.SearchByName(db, term, skip, take).ToList();
        }

        // -------------------------------------------------- Get by Name (Exact Match)
        public async Task<CustomFieldDto?> GetByNameAsync(
            string name, CancellationToken ct = default)
        {
            if (string.IsNullOrWhiteSpace(name))
                return null;

            // Trimming means surrounding spaces in the input take no part in the match.
            name = name.Trim();

            // No cancellation check follows here, so once the context exists the lookup runs to
            // completion.
            await using var db = await _factory.CreateDbContextAsync(ct);

            // PERF: Compiled query avoids per-call expression tree translation overhead.
            // See CustomFieldCompiledQueries.cs for details.
            return CustomFieldCompiledQueries.GetByName(db, name);
        }
    }
}
