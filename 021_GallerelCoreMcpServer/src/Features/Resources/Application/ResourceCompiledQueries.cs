/*
 * Holds three compiled EF Core queries over resources, each built on Base so rows with IsDeleted
 * true are never returned; each takes a context and yields ResourceDto values.
 */
using Microsoft.EntityFrameworkCore;

using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Data;
using Gallerel.Core.McpServer.Data.Entities.Scaffolded;

namespace Gallerel.Core.McpServer.Features.Resources.Application;

internal static class ResourceCompiledQueries
{
    /// <summary>
    /// Ordering by ResourceId before Skip and Take keeps pages stable; skip 20 and take 10 return
    /// the 21st to 30th live resources by id.
    /// </summary>
    public static readonly Func<AppDbContext, int, int, IEnumerable<ResourceDto>> ListPaged =
        EF.CompileQuery((AppDbContext ctx, int skip, int take) =>
            Base(ctx.Resources)
                .OrderBy(r => r.ResourceId)
                .Skip(skip)
                .Take(take)
                .Select(r => new ResourceDto(r.ResourceId, r.Name, r.Description, r.StatusCode, r.Created)));

    /// <summary>
    /// The term is wrapped in % for a contains match, with LIKE wildcards inside it left as they
    /// are; ResourceId breaks ties between equal names.
    /// </summary>
    public static readonly Func<AppDbContext, string, int, int, IEnumerable<ResourceDto>> SearchByName =
        EF.CompileQuery((AppDbContext ctx, string term, int skip, int take) =>
            Base(ctx.Resources)
                .Where(r => EF.Functions.Like(r.Name, "%" + term + "%"))
                .OrderBy(r => r.Name)
                .ThenBy(r => r.ResourceId)
                .Skip(skip)
                .Take(take)
                .Select(r => new ResourceDto(r.ResourceId, r.Name, r.Description, r.StatusCode, r.Created)));

    /// <summary>
    /// When several live resources share the name, the lowest ResourceId wins; no match gives null.
    /// </summary>
    public static readonly Func<AppDbContext, string, ResourceDto?> GetByName =
        EF.CompileQuery((AppDbContext ctx, string name) =>
            Base(ctx.Resources)
                .Where(r => r.Name == name)
                .OrderBy(r => r.ResourceId)
                .Select(r => new ResourceDto(r.ResourceId, r.Name, r.Description, r.StatusCode, r.Created))
                .FirstOrDefault());

    /// <summary>A null IsDeleted counts as live, as in the category and application listings.</summary>
    private static IQueryable<Resource> Base(IQueryable<Resource> source) =>
        source.Where(r => r.IsDeleted == null || r.IsDeleted == false);
}
