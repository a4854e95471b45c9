#nullable disable warnings

namespace Gallerel.Core.McpServer.Features.LogViews.Application;

using Microsoft.EntityFrameworkCore;

using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Data;
using Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Compiled EF queries for the LogView dimension reference read path.
/// All queries filter on the structural constants rather than on a Type-code lookup.
/// Results project to <see cref="LogViewDto"/>.
/// </summary>
internal static class LogViewCompiledQueries
{
    /// <summary>LogView rows in dbo.MessageView always have <see cref="MessageView.MessageViewType"/> = 0.</summary>
    internal const int LogViewTypeId = 0;

    /// <summary>All active LogViews with pagination, ordered by ID.</summary>
    public static readonly Func<AppDbContext, int, int, IEnumerable<LogViewDto>> ListPaged =
        EF.CompileQuery((AppDbContext ctx, int skip, int take) =>
            Base(ctx.MessageViews)
                .OrderBy(mv => mv.MessageViewId)
                .Skip(skip)
                .Take(take)
                .Select(mv => new LogViewDto(
                    mv.MessageViewId,
                    mv.Name,
                    mv.IsActive,
                    mv.Created)));

    /// <summary>Active LogViews whose name contains a search term, ordered by name.</summary>
    public static readonly Func<AppDbContext, string, int, int, IEnumerable<LogViewDto>> SearchByName =
        EF.CompileQuery((AppDbContext ctx, string term, int skip, int take) =>
            Base(ctx.MessageViews)
                .Where(mv => EF.Functions.Like(mv.Name, "%" + term + "%"))
                .OrderBy(mv => mv.Name)
                .ThenBy(mv => mv.MessageViewId)
                .Skip(skip)
                .Take(take)
                .Select(mv => new LogViewDto(
                    mv.MessageViewId,
                    mv.Name,
                    mv.IsActive,
                    mv.Created)));

    /// <summary>Exact-name lookup among active LogViews, lowest ID first; null when not found.</summary>
    public static readonly Func<AppDbContext, string, LogViewDto> GetByName =
        EF.CompileQuery((AppDbContext ctx, string name) =>
            Base(ctx.MessageViews)
                .Where(mv => mv.Name == name)
                .OrderBy(mv => mv.MessageViewId)
                .Select(mv => new LogViewDto(
                    mv.MessageViewId,
                    mv.Name,
                    mv.IsActive,
                    mv.Created))
                .FirstOrDefault());

    // -------------------------------------------------------------------------
    // Internal helpers
    // -------------------------------------------------------------------------

    /// <summary>Base filter shared by all LogView reference queries.</summary>
    private static IQueryable<MessageView> Base(IQueryable<MessageView> source) =>
        source.Where(mv =>
            mv.MessageViewType == LogViewTypeId &&
            mv.IsActive &&
            !mv.IsDeleted);
}
