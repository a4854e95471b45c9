using Microsoft.EntityFrameworkCore;

using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Data;

namespace Gallerel.Core.McpServer.Features.Contracts.Application;

/// <summary>
/// Pre-compiled queries for the Contract aggregate.
/// Project → DTO inside the compiled query so EF Core doesn't track the entity.
/// </summary>
internal static class ContractCompiledQueries
{
    /// <summary>
    /// Ordering by ContractId gives Skip/Take a stable page sequence; without a total order SQL
    /// Server may return rows in any order, so pages could repeat or skip contracts.
    /// </summary>
    public static readonly Func<AppDbContext, int, int, IEnumerable<ContractDto>> ListPaged =
            EF.CompileQuery(
                    (AppDbContext ctx, int skip, int take) => Base(ctx.Contracts)
                        .OrderBy(s => s.ContractId)
                        .Skip(skip)
                        .Take(take)
                        .Select(s => new ContractDto(s.ContractId, s.Name, s.Description, s.IsActive, s.Created)));

    /// <summary>
    /// Any name containing the term matches; an empty term
    /// matches every active contract. Results are ordered by Name, then ContractId, for paging.
    /// </summary>
    public static readonly Func<AppDbContext, string, int, int, IEnumerable<ContractDto>> SearchByName =
            EF.CompileQuery(
                    (AppDbContext ctx, string term, int skip, int take) => Base(ctx.Contracts)
                        .Where(s => s.Name.Contains(term))
                        .OrderBy(s => s.Name)
                        .ThenBy(s => s.ContractId)
                        .Skip(skip)
                        .Take(take)
                        .Select(s => new ContractDto(s.ContractId, s.Name, s.Description, s.IsActive, s.Created)));

    /// <summary>
    /// Names may not be unique here, so ordering by ContractId makes the lowest id win; null when
    /// none match.
    /// </summary>
    public static readonly Func<AppDbContext, string, ContractDto?> GetByName =
            EF.CompileQuery(
                    (AppDbContext ctx, string name) => Base(ctx.Contracts)
                        .Where(s => s.Name == name)
                        .OrderBy(s => s.ContractId)
                        .Select(s => new ContractDto(s.ContractId, s.Name, s.Description, s.IsActive, s.Created))
                        .FirstOrDefault());

    /// <summary>
    /// Every query goes through this filter, so inactive or soft-deleted contracts are never
    /// returned.
    /// </summary>
    private static IQueryable<Data.Entities.Scaffolded.Contract> Base(IQueryable<Data.Entities.Scaffolded.Contract> source)
        => source.Where(s => s.IsActive && !s.IsDeleted);
}
