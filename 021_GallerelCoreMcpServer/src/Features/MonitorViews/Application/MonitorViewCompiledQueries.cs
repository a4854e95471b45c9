using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;

using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Data;
using Gallerel.Core.McpServer.Data.Entities.Scaffolded;

namespace Gallerel.Core.McpServer.Features.MonitorViews.Application;

/// <summary>
/// EF Core compiled queries for the MonitorView feature.
/// </summary>
/// <remarks>
/// Pattern: static readonly CompiledQuery delegates initialised once at class load.
/// </remarks>
internal static class MonitorViewCompiledQueries
{
    /// <summary>
    /// EF Core MessageViewType discriminator value for MonitorView entities.
    /// </summary>
    internal const int MonitorViewTypeId = 2;

    /// <summary>
    /// Compiled paged list query. Caller supplies skip and take.
    /// </summary>
    public static readonly Func<AppDbContext, int, int, IEnumerable<MonitorViewDto>> ListPaged =
        EF.CompileQuery((AppDbContext ctx, int skip, int take) =>
            Base(ctx.MessageViews)
                .OrderBy(mv => mv.MessageViewId)
                .Skip(skip)
                .Take(take)
                .Select(mv => new MonitorViewDto(mv.MessageViewId, mv.Name, mv.MessageViewType, mv.Created)));

    /// <summary>
    /// Compiled paged search query. Caller supplies search term plus skip and take.
    /// </summary>
    public static readonly Func<AppDbContext, string, int, int, IEnumerable<MonitorViewDto>> SearchByName =
        EF.CompileQuery((AppDbContext ctx, string term, int skip, int take) =>
            Base(ctx.MessageViews)
                .Where(mv => EF.Functions.Like(mv.Name, "%" + term + "%"))
                .OrderBy(mv => mv.Name)
                .ThenBy(mv => mv.MessageViewId)
                .Skip(skip)
                .Take(take)
                .Select(mv => new MonitorViewDto(mv.MessageViewId, mv.Name, mv.MessageViewType, mv.Created)));

    /// <summary>
    /// Compiled single-entity query by name (exact match).
    /// </summary>
    public static readonly Func<AppDbContext, string, MonitorViewDto?> GetByName =
        EF.CompileQuery((AppDbContext ctx, string name) =>
            Base(ctx.MessageViews)
                .Where(mv => mv.Name == name)
                .OrderBy(mv => mv.MessageViewId)
                .Select(mv => new MonitorViewDto(mv.MessageViewId, mv.Name, mv.MessageViewType, mv.Created))
                .FirstOrDefault());

    // ---------------------------------------------------------------------------
    // Helpers
    // ---------------------------------------------------------------------------

    internal static IQueryable<MessageView> Base(IQueryable<MessageView> source) =>
        source.Where(mv => mv.MessageViewType == MonitorViewTypeId && mv.IsActive && !mv.IsDeleted);
}
