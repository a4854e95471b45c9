/*
 * Precompiled EF Core queries read BPM rows that pass the shared Base filter (active and not
 * deleted) and project them to DTOs. ListPaged pages through them by id, SearchByName pages
 * through name matches, and GetByName returns one row's detail or null.
 */
using Microsoft.EntityFrameworkCore;

using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Data;
using Gallerel.Core.McpServer.Data.Entities.Scaffolded;

using System.Linq;

namespace Gallerel.Core.McpServer.Features.Bpms.Application;
/// <summary>
/// Reusable compiled queries for high-frequency BPM read operations.
/// </summary>
internal static class BpmCompiledQueries
{
    /// <summary>
    /// Ordering by BPMId keeps Skip/Take pages stable; for example, skip 20 and take 10 returns the
    /// third page of ten.
    /// </summary>
    public static readonly System.Func<AppDbContext, int, int, System.Collections.Generic.IEnumerable<BpmDto>> ListPaged =
        EF.CompileQuery((AppDbContext ctx, int skip, int take) =>
            Base(ctx.BPMs)
                .OrderBy(b => b.BPMId)
                .Skip(skip)
                .Take(take)
                .Select(b => new BpmDto(b.BPMId, b.Name, b.Description, b.IsActive, b.Created)));

    /// <summary>
    /// The term is wrapped in % on both sides, so it matches anywhere in Name, and ties on Name
    /// fall back to BPMId.
    /// </summary>
    public static readonly System.Func<AppDbContext, string, int, int, System.Collections.Generic.IEnumerable<BpmDto>> SearchByName =
        EF.CompileQuery((AppDbContext ctx, string term, int skip, int take) =>
            Base(ctx.BPMs)
                .Where(b => EF.Functions.Like(b.Name, "%" + term + "%"))
                .OrderBy(b => b.Name)
                .ThenBy(b => b.BPMId)
                .Skip(skip)
                .Take(take)
                .Select(b => new BpmDto(b.BPMId, b.Name, b.Description, b.IsActive, b.Created)));

    /// <summary>
    /// If several qualifying rows share the name, the lowest BPMId wins, and no match yields null;
    /// only this query returns JsonData.
    /// </summary>
    public static readonly System.Func<AppDbContext, string, BpmDetailDto?> GetByName =
        EF.CompileQuery((AppDbContext ctx, string name) =>
            Base(ctx.BPMs)
                .Where(b => b.Name == name)
                .OrderBy(b => b.BPMId)
                .Select(b => new BpmDetailDto(b.BPMId, b.Name, b.Description, b.JsonData, b.IsActive, b.Created))
                .FirstOrDefault());

    /// <summary>
    /// Each query starts here, so a row must have IsActive true and IsDeleted false to be returned.
    /// </summary>
    private static IQueryable<BPM> Base(IQueryable<BPM> source) =>
        source.Where(b => b.IsActive && !b.IsDeleted);
}
