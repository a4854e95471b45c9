using Microsoft.EntityFrameworkCore;

using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Data;
using Gallerel.Core.McpServer.Data.Entities.Scaffolded;

namespace Gallerel.Core.McpServer.Features.Categories.Application;

/// <summary>
/// Pre-compiled EF Core queries for the highest-frequency Categories read paths (P12-01).
/// Each <c>Func&lt;TCtx, …&gt;</c> is compiled once per process; subsequent invocations skip
/// expression-tree → SQL translation. Soft-delete filter is baked in (no per-call <c>Where</c>).
///
/// <para><b>Adoption</b>: hot-path <see cref="CategoryService"/> methods route into these queries.
/// New query shapes are added as new entries here — never inline in a Service method.</para>
///
/// <para><b>Test isolation</b>: compiled queries are bound to a specific <see cref="AppDbContext"/>
/// instance passed as the first delegate parameter. There is no per-DbContext statics state.</para>
/// </summary>
internal static class CategoryCompiledQueries
{
    // ==================== FULL LIST ====================

    /// <summary>
    /// Paged listing of Categories. Result set is pre-paginated by the database.
    /// </summary>
    public static readonly Func<AppDbContext, int, int, IEnumerable<CategoryDto>> ListPaged =
        EF.CompileQuery((AppDbContext ctx, int skip, int take) =>
            Base(ctx.Categories!)
                .OrderBy(e => e.CategoryId)
                .Skip(skip)
                .Take(take)
                .Select(e => new CategoryDto(
                    e.CategoryId,
                    e.Name,
                    e.Description,
                    e.Created)));

    // ==================== SEARCH ====================

    /// <summary>
    /// Paged search over Category name (contains). Bind name fragment via <c>term</c>
    /// — DSL term validation runs in <see cref="CategoryService.SearchAsync"/> before dispatch.
    /// <para>
    /// Uses <c>EF.Functions.Like</c> with <c>%term%</c> (NOT <c>string.Contains</c>): the latter
    /// translates to <c>LIKE N'%term%' … COLLATE Latin1_General_CI_AS_KS_WS_1</c> which prevents
    /// SQL Server from using the <c>IX_Categories_Name</c> index. The <c>Like</c> shape produces
    /// a plain <c>LIKE @term</c> against the column with its own collation, allowing the
    /// non-clustered index to be considered by the query optimiser (P12-02 re-measurement).
    /// </para>
    /// </summary>
    public static readonly Func<AppDbContext, string, int, int, IEnumerable<CategoryDto>> SearchByName =
        EF.CompileQuery((AppDbContext ctx, string term, int skip, int take) =>
            Base(ctx.Categories!)
                .Where(e => EF.Functions.Like(e.Name!, "%" + term + "%"))
                .OrderBy(e => e.Name)
                .ThenBy(e => e.CategoryId)
                .Skip(skip)
                .Take(take)
                .Select(e => new CategoryDto(
                    e.CategoryId,
                    e.Name,
                    e.Description,
                    e.Created)));

    // ==================== BY NAME ====================

    /// <summary>
    /// Single-by-name lookup; ordered by CategoryId then FirstOrDefault. Multiple soft-deleted
    /// rows could match the same name (the unique index is partial in MonitorConfigDB while
    /// live in GallerelDB) — OrderBy + FirstOrDefault is deterministic.
    /// </summary>
    public static readonly Func<AppDbContext, string, CategoryDto?> GetByName =
        EF.CompileQuery((AppDbContext ctx, string name) =>
            Base(ctx.Categories!)
                .Where(e => e.Name == name)
                .OrderBy(e => e.CategoryId)
                .Select(e => new CategoryDto(
                    e.CategoryId,
                    e.Name,
                    e.Description,
                    e.Created))
                .FirstOrDefault());

    /// <summary>
    /// Shared soft-delete filter applied first by every compiled query. A row counts as live when
    /// IsDeleted is null or false, so rows that never had the flag set stay visible; only an
    /// explicit true hides them. Because it returns an IQueryable and runs inside the
    /// EF.CompileQuery lambdas, the predicate is translated into each query's SQL rather than
    /// evaluated in memory. Any change here alters the rows returned by ListPaged, SearchByName and
    /// GetByName together, including which page a row lands on, since Skip and Take run after this
    /// filter. The method takes the source as a parameter so callers can add Where, OrderBy and
    /// Select on top without repeating the soft-delete condition.
    /// </summary>
    private static IQueryable<Category> Base(IQueryable<Category> source) =>
        source.Where(e => !e.IsDeleted.HasValue || !e.IsDeleted.Value);
}
