using Microsoft.EntityFrameworkCore;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Data;
using Gallerel.Core.McpServer.Data.Entities.Scaffolded;

namespace Gallerel.Core.McpServer.Features.Sources.Application;

// EF Core compiled queries for Source list / lookup paths.
// Each delegate skips the per-invocation expression-tree translation cost.
// The paging variants apply an explicit OrderBy so Skip/Take returns stable pages.
internal static class SourceCompiledQueries
{
    // `Base` applies the `IsDeleted == false` filter shared by every query below.
    public static readonly Func<AppDbContext, int, int, IEnumerable<SourceDto>> ListPaged =
        EF.CompileQuery((AppDbContext ctx, int skip, int take) => Base(ctx.Sources)
            .OrderBy(s => s.SourceId)
            .Skip(skip)
            .Take(take)
            .AsNoTracking()
            .Select(s => new SourceDto(
                s.SourceId, s.Name, s.Description, s.IsDeleted, s.IsAlive,
                s.LastPing, s.AgentType, s.Environment, s.Version, s.Created)));

    /// <summary>
    /// Term goes inside the LIKE pattern unescaped, so any % or _ it contains acts as a wildcard,
    /// and an empty term matches every non-deleted source. Ordering by Name alone would leave
    /// sources with equal names in no fixed order, so ThenBy(SourceId) keeps Skip/Take pages from
    /// overlapping or dropping rows.
    /// </summary>
    public static readonly Func<AppDbContext, string, int, int, IEnumerable<SourceDto>> SearchByName =
        EF.CompileQuery((AppDbContext ctx, string term, int skip, int take) => Base(ctx.Sources)
            .Where(s => EF.Functions.Like(s.Name, "%" + term + "%"))
            .OrderBy(s => s.Name)
            .ThenBy(s => s.SourceId)
            .Skip(skip)
            .Take(take)
            .AsNoTracking()
            .Select(s => new SourceDto(
                s.SourceId, s.Name, s.Description, s.IsDeleted, s.IsAlive,
                s.LastPing, s.AgentType, s.Environment, s.Version, s.Created)));

    /// <summary>
    /// Names may repeat, so OrderBy(SourceId) makes FirstOrDefault return the lowest-id match every
    /// time. Returns null when no non-deleted source has that exact name.
    /// </summary>
    public static readonly Func<AppDbContext, string, SourceDto?> GetByName =
        EF.CompileQuery((AppDbContext ctx, string name) => Base(ctx.Sources)
            .Where(s => s.Name == name)
            .OrderBy(s => s.SourceId)
            .Select(s => new SourceDto(
                s.SourceId, s.Name, s.Description, s.IsDeleted, s.IsAlive,
                s.LastPing, s.AgentType, s.Environment, s.Version, s.Created))
            .FirstOrDefault());

    // Shared base query: excludes deleted sources.
    internal static IQueryable<Source> Base(IQueryable<Source> source) =>
        source.Where(s => !s.IsDeleted);
}
