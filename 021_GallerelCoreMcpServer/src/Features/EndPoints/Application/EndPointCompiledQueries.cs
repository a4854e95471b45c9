using Microsoft.EntityFrameworkCore;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Data;
using Gallerel.Core.McpServer.Data.Entities.Scaffolded;

namespace Gallerel.Core.McpServer.Features.EndPoints.Application;

/// <summary>
/// Compiled EF Core queries for EndPoint read paths.
/// Eliminates per-request expression-tree compilation overhead for all active/non-deleted read queries.
/// All queries project directly to <see cref="EndPointDto"/> — never return raw entities.
/// </summary>
internal static class EndPointCompiledQueries
{
    // ── Shared base filter ───────────────────────────────────────────────────
    private static IQueryable<EndPoint> Base(IQueryable<EndPoint> source) =>
        source.Where(e => e.IsActive && !e.IsDeleted);

    // ── 1. List with pagination ───────────────────────────────────────────────
    public static readonly Func<AppDbContext, int, int, IEnumerable<EndPointDto>> ListPaged =
        EF.CompileQuery(
            (AppDbContext ctx, int skip, int take) =>
                Base(ctx.EndPoints)
                    .OrderBy(e => e.EndPointId)
                    .Skip(skip)
                    .Take(take)
                    .Select(e => new EndPointDto(
                        e.EndPointId,
                        e.Name,
                        e.Description,
                        e.URI,
                        e.DynamicURI,
                        e.Direction,
                        e.IsActive,
                        e.Created,
                        e.MessageEncodingType)));

    // ── 2. Search by name (LIKE) with pagination ─────────────────────────────
    public static readonly Func<AppDbContext, string, int, int, IEnumerable<EndPointDto>> SearchByName =
        EF.CompileQuery(
            (AppDbContext ctx, string term, int skip, int take) =>
                Base(ctx.EndPoints)
                    .Where(e => EF.Functions.Like(e.Name, "%" + term + "%"))
                    .OrderBy(e => e.Name)
                    .ThenBy(e => e.EndPointId)
                    .Skip(skip)
                    .Take(take)
                    .Select(e => new EndPointDto(
                        e.EndPointId,
                        e.Name,
                        e.Description,
                        e.URI,
                        e.DynamicURI,
                        e.Direction,
                        e.IsActive,
                        e.Created,
                        e.MessageEncodingType)));

    // ── 3. Get single by name ────────────────────────────────────────────────
    public static readonly Func<AppDbContext, string, EndPointDto> GetByName =
        EF.CompileQuery(
            (AppDbContext ctx, string name) =>
                Base(ctx.EndPoints)
                    .Where(e => e.Name == name)
                    .OrderBy(e => e.EndPointId)
                    .Select(e => new EndPointDto(
                        e.EndPointId,
                        e.Name,
                        e.Description,
                        e.URI,
                        e.DynamicURI,
                        e.Direction,
                        e.IsActive,
                        e.Created,
                        e.MessageEncodingType))
                    .FirstOrDefault());
}
