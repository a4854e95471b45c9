/*
 * Precompiled Entity Framework queries read integrations as IntegrationDto records, and every
 * query first passes through Base so only active, non-deleted rows are seen. Each delegate is
 * built once when the class loads, and callers supply their own AppDbContext on every call.
 */
using Microsoft.EntityFrameworkCore;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Data;
using Gallerel.Core.McpServer.Data.Entities.Scaffolded;

namespace Gallerel.Core.McpServer.Features.Integrations.Application;

internal static class IntegrationCompiledQueries
{
    /// <summary>
    /// Ordering by IntegrationId gives a stable order, so consecutive skip/take pages neither
    /// repeat nor miss rows.
    /// </summary>
    public static readonly Func<AppDbContext, int, int, IEnumerable<IntegrationDto>> ListPaged =
        EF.CompileQuery((AppDbContext ctx, int skip, int take) =>
            Base(ctx.Integrations)
                .OrderBy(i => i.IntegrationId)
                .Skip(skip)
                .Take(take)
                .Select(i => new IntegrationDto(
                    i.IntegrationId,
                    i.Name,
                    i.IsActive,
                    i.Created,
                    i.Description)));

    /// <summary>
    /// The term is wrapped in % on both sides, so it matches anywhere in the name; any % or _
    /// inside the term also acts as a wildcard.
    /// </summary>
    public static readonly Func<AppDbContext, string, int, int, IEnumerable<IntegrationDto>> SearchByName =
        EF.CompileQuery((AppDbContext ctx, string term, int skip, int take) =>
            Base(ctx.Integrations)
                .Where(i => EF.Functions.Like(i.Name, "%" + term + "%"))
                .OrderBy(i => i.Name)
                .ThenBy(i => i.IntegrationId)
                .Skip(skip)
                .Take(take)
                .Select(i => new IntegrationDto(
                    i.IntegrationId,
                    i.Name,
                    i.IsActive,
                    i.Created,
                    i.Description)));

    /// <summary>
    /// This is an exact name match; if several rows share the name, the one with the lowest
    /// IntegrationId wins, and the result is null when none match.
    /// </summary>
    public static readonly Func<AppDbContext, string, IntegrationDto?> GetByName =
        EF.CompileQuery((AppDbContext ctx, string name) =>
            Base(ctx.Integrations)
                .Where(i => i.Name == name)
                .OrderBy(i => i.IntegrationId)
                .Select(i => new IntegrationDto(
                    i.IntegrationId,
                    i.Name,
                    i.IsActive,
                    i.Created,
                    i.Description))
                .FirstOrDefault());

    /// <summary>
    /// The soft-delete and active filter shared by all three queries.
    /// </summary>
    private static IQueryable<Integration> Base(IQueryable<Integration> source)
        => source.Where(i => i.IsActive && !i.IsDeleted);
}
