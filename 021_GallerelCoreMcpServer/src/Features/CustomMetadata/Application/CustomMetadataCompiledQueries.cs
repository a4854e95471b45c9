using Microsoft.EntityFrameworkCore;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Data;
using Gallerel.Core.McpServer.Data.Entities.Scaffolded;

namespace Gallerel.Core.McpServer.Features.CustomMetadata.Application;

/// <summary>Pre-compiled LINQ queries for custom metadata — eliminates expression-tree rebuild on every call.</summary>
internal static class CustomMetadataCompiledQueries
{
    // Shared filter for every query variant: only active, non-deleted entries.
    private static IQueryable<CustomMetaData> Base(IQueryable<CustomMetaData> source)
        => source.Where(c => c.IsActive && !c.IsDeleted);

    // ── list_custom_metadata ──────────────────────────────────────────────
    public static readonly Func<AppDbContext, int, int, IEnumerable<CustomMetaDataDto>> ListPaged =
        EF.CompileQuery((AppDbContext ctx, int skip, int take) =>
            Base(ctx.CustomMetaDatas)
                .OrderBy(c => c.CustomMetaDataId)
                .Skip(skip)
                .Take(take)
                .Select(c => new CustomMetaDataDto(
                    c.CustomMetaDataId, c.Name, c.Description,
                    c.DataType, c.RepositoryTypes, c.RepositoryTypesRequired,
                    c.IsActive, c.Created)));

    // ── search_custom_metadata ────────────────────────────────────────────
    public static readonly Func<AppDbContext, string, int, int, IEnumerable<CustomMetaDataDto>> SearchByName =
        EF.CompileQuery((AppDbContext ctx, string term, int skip, int take) =>
            Base(ctx.CustomMetaDatas)
                .Where(c => EF.Functions.Like(c.Name, "%" + term + "%"))
                .OrderBy(c => c.Name)
                .ThenBy(c => c.CustomMetaDataId)
                .Skip(skip)
                .Take(take)
                .Select(c => new CustomMetaDataDto(
                    c.CustomMetaDataId, c.Name, c.Description,
                    c.DataType, c.RepositoryTypes, c.RepositoryTypesRequired,
                    c.IsActive, c.Created)));

    // ── get_custommetadata_by_name ────────────────────────────────────────
    public static readonly Func<AppDbContext, string, CustomMetaDataDto?> GetByName =
        EF.CompileQuery((AppDbContext ctx, string name) =>
            Base(ctx.CustomMetaDatas)
                .Where(c => c.Name == name)
                .OrderBy(c => c.CustomMetaDataId)
                .Select(c => new CustomMetaDataDto(
                    c.CustomMetaDataId, c.Name, c.Description,
                    c.DataType, c.RepositoryTypes, c.RepositoryTypesRequired,
                    c.IsActive, c.Created))
                .FirstOrDefault());
}
