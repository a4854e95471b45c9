/*
 * Provides three precompiled EF Core queries over domains that are both active and not deleted,
 * each projecting rows into DomainDto. All three run through the shared Base filter, so a change
 * there alters every query. The delegates are created once as static fields and are called with a
 * caller-supplied AppDbContext plus query arguments.
 */
using Microsoft.EntityFrameworkCore;

using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Data;
using Gallerel.Core.McpServer.Data.Entities.Scaffolded;

namespace Gallerel.Core.McpServer.Features.Domains.Application;

/// <summary>
/// EF Core compiled queries for the Domain aggregate.
/// </summary>
internal static class DomainCompiledQueries
{
    // Base query filter for active, non-deleted records.
    private static IQueryable<Domain> Base(IQueryable<Domain> source)
        => source.Where(d => d.IsActive && !d.IsDeleted);

    /// <summary>
    /// Pages in ascending DomainId order, with skip and take applied in the query; for example,
    /// skip 20 and take 10 returns the third page of ten.
    /// </summary>
    public static readonly Func<AppDbContext, int, int, IEnumerable<DomainDto>> ListPaged =
        EF.CompileQuery((AppDbContext ctx, int skip, int take) =>
            Base(ctx.Domains)
                .OrderBy(d => d.DomainId)
                .Skip(skip)
                .Take(take)
                .Select(d => new DomainDto(
                    d.DomainId,
                    d.Name,
                    d.Description,
                    d.IsActive,
                    d.Created)));

    /// <summary>
    /// Matches names containing term anywhere, so a % or _ inside term also acts as a wildcard.
    /// ThenBy on DomainId keeps page order stable when names tie.
    /// </summary>
    public static readonly Func<AppDbContext, string, int, int, IEnumerable<DomainDto>> SearchByName =
        EF.CompileQuery((AppDbContext ctx, string term, int skip, int take) =>
            Base(ctx.Domains)
                .Where(d => EF.Functions.Like(d.Name, "%" + term + "%"))
                .OrderBy(d => d.Name)
                .ThenBy(d => d.DomainId)
                .Skip(skip)
                .Take(take)
                .Select(d => new DomainDto(
                    d.DomainId,
                    d.Name,
                    d.Description,
                    d.IsActive,
                    d.Created)));

    /// <summary>
    /// Uses an exact name match; when several rows share the name the lowest DomainId wins, and
    /// null comes back when none match.
    /// </summary>
    public static readonly Func<AppDbContext, string, DomainDto?> GetByName =
        EF.CompileQuery((AppDbContext ctx, string name) =>
            Base(ctx.Domains)
                .Where(d => d.Name == name)
                .OrderBy(d => d.DomainId)
                .Select(d => new DomainDto(
                    d.DomainId,
                    d.Name,
                    d.Description,
                    d.IsActive,
                    d.Created))
                .FirstOrDefault());
}
