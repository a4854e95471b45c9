/*
 * Precompiled EF Core queries that read services that are active and not deleted, and project each
 * one to a row that carries its linked system's name. All four queries start from the shared Base
 * filter, so changing that filter changes every query. The listing and search queries take skip
 * and take from the caller, and the two lookups by name return at most one row. Each query is
 * compiled once into a static delegate and is then run with whatever context the caller passes in.
 */
using Microsoft.EntityFrameworkCore;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Data;
using Gallerel.Core.McpServer.Data.Entities.Scaffolded;

namespace Gallerel.Core.McpServer.Features.Services.Application;

internal static class ServiceCompiledQueries
{
    /// <summary>
    /// A service is visible only when it is active and not deleted.
    /// </summary>
    private static IQueryable<Service> Base(IQueryable<Service> q) =>
        q.Where(s => s.IsActive && !s.IsDeleted);

    /// <summary>
    /// Ordering by ServiceId keeps pages stable between calls, so skip 20 and take 10 return the
    /// 21st to 30th visible services by id.
    /// </summary>
    public static readonly Func<AppDbContext, int, int, IEnumerable<ServiceDto>> ListPaged =
        EF.CompileQuery((AppDbContext ctx, int skip, int take) =>
            Base(ctx.Services)
                .OrderBy(s => s.ServiceId)
                .Skip(skip)
                .Take(take)
                .Select(s =>
                    new ServiceDto(
                        s.ServiceId,
                        s.Name,
                        s.Description,
                        s.Direction,
                        s.IsActive,
                        s.Created,
                        s.System != null ? s.System.Name : null)));

    /// <summary>
    /// The term is wrapped in % so it matches anywhere in the name, and any % or _ inside the term
    /// also acts as a wildcard. ThenBy ServiceId breaks ties between equal names so that paging
    /// stays deterministic.
    /// </summary>
    public static readonly Func<AppDbContext, string, int, int, IEnumerable<ServiceDto>> SearchByName =
        EF.CompileQuery((AppDbContext ctx, string term, int skip, int take) =>
            Base(ctx.Services)
                .Where(s => EF.Functions.Like(s.Name, "%" + term + "%"))
                .OrderBy(s => s.Name)
                .ThenBy(s => s.ServiceId)
                .Skip(skip)
                .Take(take)
                .Select(s =>
                    new ServiceDto(
                        s.ServiceId,
                        s.Name,
                        s.Description,
                        s.Direction,
                        s.IsActive,
                        s.Created,
                        s.System != null ? s.System.Name : null)));

    /// <summary>
    /// If several visible services share the exact name, ordering by ServiceId makes the lowest id
    /// win. The result is null when no service matches.
    /// </summary>
    public static readonly Func<AppDbContext, string, ServiceDto?> GetByName =
        EF.CompileQuery((AppDbContext ctx, string name) =>
            Base(ctx.Services)
                .Where(s => s.Name == name)
                .OrderBy(s => s.ServiceId)
                .Select(s =>
                    new ServiceDto(
                        s.ServiceId,
                        s.Name,
                        s.Description,
                        s.Direction,
                        s.IsActive,
                        s.Created,
                        s.System != null ? s.System.Name : null))
                .FirstOrDefault());

    /// <summary>
    /// The service and its system for the explain view; null when no active service has the name.
    /// </summary>
    public static readonly Func<AppDbContext, string, Task<ServiceExplainRow?>> ExplainByName =
        EF.CompileAsyncQuery((AppDbContext ctx, string name) =>
            Base(ctx.Services)
                .Where(s => s.Name == name)
                .OrderBy(s => s.ServiceId)
                .Select(s => (ServiceExplainRow?)new ServiceExplainRow(
                    s.ServiceId,
                    s.Name,
                    s.Description,
                    s.Direction,
                    s.IsActive,
                    s.Created,
                    s.SystemId,
                    s.System != null ? s.System.Name : null))
                .FirstOrDefault());

    /// <summary>
    /// Holds the DTO fields plus SystemId. Because it is a struct, ExplainByName casts to the
    /// nullable type so that FirstOrDefault yields null rather than a default row.
    /// </summary>
    internal readonly record struct ServiceExplainRow(int ServiceId, string Name, string? Description, int Direction, bool IsActive, DateTime Created, int? SystemId, string? SystemName);
}
