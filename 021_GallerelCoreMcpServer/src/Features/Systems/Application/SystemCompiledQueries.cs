/*
 * Defines three precompiled EF Core queries over Systems. Each one passes through Base, so only
 * active, non-deleted rows are seen, and each projects to SystemDto. ListPaged pages rows by id,
 * SearchByName pages substring matches on name, and GetByName returns one exact-name match.
 */
using Microsoft.EntityFrameworkCore;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Data;
using Gallerel.Core.McpServer.Data.Entities.Scaffolded;

namespace Gallerel.Core.McpServer.Features.Systems.Application;

/// <summary>
/// Precompiled EF queries for Systems list/search/get. Avoids per-call expression-translation overhead.
/// </summary>
internal static class SystemCompiledQueries {
    /// <summary>
    /// Ordering by SystemId keeps Skip/Take pages stable; skip 20, take 10 returns the 21st to 30th
    /// rows in id order.
    /// </summary>
    public static readonly Func<AppDbContext, int, int, IEnumerable<SystemDto>> ListPaged =
        EF.CompileQuery((AppDbContext ctx, int skip, int take) =>
            Base(ctx.Systems)
                .OrderBy(s => s.SystemId)
                .Skip(skip)
                .Take(take)
                .Select(s => new SystemDto(s.SystemId, s.Name, s.Description, s.IsActive, s.Created, s.WebSite)));

    /// <summary>
    /// Wrapping term in % makes LIKE match any name containing it. Ordering by SystemId after Name
    /// keeps equal names in a fixed order across pages.
    /// </summary>
    public static readonly Func<AppDbContext, string, int, int, IEnumerable<SystemDto>> SearchByName =
        EF.CompileQuery((AppDbContext ctx, string term, int skip, int take) =>
            Base(ctx.Systems)
                .Where(s => EF.Functions.Like(s.Name, "%" + term + "%"))
                .OrderBy(s => s.Name)
                .ThenBy(s => s.SystemId)
                .Skip(skip)
                .Take(take)
                .Select(s => new SystemDto(s.SystemId, s.Name, s.Description, s.IsActive, s.Created, s.WebSite)));

    /// <summary>
    /// With duplicate names, the lowest SystemId wins; no match yields null.
    /// </summary>
    public static readonly Func<AppDbContext, string, SystemDto?> GetByName =
        EF.CompileQuery((AppDbContext ctx, string name) =>
            Base(ctx.Systems)
                .Where(s => s.Name == name)
                .OrderBy(s => s.SystemId)
                .Select(s => new SystemDto(s.SystemId, s.Name, s.Description, s.IsActive, s.Created, s.WebSite))
                .FirstOrDefault());

    /// <summary>
    /// Every query starts from this filter.
    /// </summary>
    private static IQueryable<Data.Entities.Scaffolded.System> Base(IQueryable<Data.Entities.Scaffolded.System> source)
        => source.Where(s => s.IsActive && !s.IsDeleted);
}
