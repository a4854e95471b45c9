/*
 * Holds three EF Core compiled queries over the Applications set, each projecting rows to
 * ApplicationDto. Every query first passes through Base, so soft-deleted rows are left out. The
 * static constructor builds all three delegates once, and callers invoke them with their own
 * AppDbContext.
 */
namespace Gallerel.Core.McpServer.Features.Applications.Application
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Microsoft.EntityFrameworkCore;
    using Gallerel.Core.McpServer.Abstractions;
    using Gallerel.Core.McpServer.Data;
    using Gallerel.Core.McpServer.Data.Entities.Scaffolded;

    internal static class ApplicationCompiledQueries
    {
        /// <summary>
        /// Assigns each readonly field before first use, so the query translation is done once
        /// rather than per call.
        /// </summary>
        static ApplicationCompiledQueries()
        {
            // Ordering by ApplicationId keeps pages stable; skip 20, take 10 returns the 21st to
            // 30th rows by id.
            ListPaged = EF.CompileQuery((AppDbContext ctx, int skip, int take) =>
                Base(ctx.Applications)
                    .OrderBy(e => e.ApplicationId)
                    .Skip(skip)
                    .Take(take)
                    .Select(e => new ApplicationDto(
                        e.ApplicationId,
                        e.Name,
                        e.Description,
                        e.Created)));

            // The term is wrapped as %term%, a contains match; ThenBy on ApplicationId orders rows
            // that share a name, keeping paging stable.
            SearchByName = EF.CompileQuery((AppDbContext ctx, string term, int skip, int take) =>
                Base(ctx.Applications)
                    .Where(e => EF.Functions.Like(e.Name, "%" + term + "%"))
                    .OrderBy(e => e.Name)
                    .ThenBy(e => e.ApplicationId)
                    .Skip(skip)
                    .Take(take)
                    .Select(e => new ApplicationDto(
                        e.ApplicationId,
                        e.Name,
                        e.Description,
                        e.Created)));

            // Yields null when no non-deleted row has that exact name; among duplicates, the
            // lowest ApplicationId wins.
            GetByName = EF.CompileQuery((AppDbContext ctx, string name) =>
                Base(ctx.Applications)
                    .Where(e => e.Name == name)
                    .OrderBy(e => e.ApplicationId)
                    .Select(e => new ApplicationDto(
                        e.ApplicationId,
                        e.Name,
                        e.Description,
                        e.Created))
                    .FirstOrDefault());
        }

        /// <summary>
        /// Keeps rows whose IsDeleted is null or false; only true is excluded.
        /// </summary>
        private static IQueryable<Application> Base(IQueryable<Application> source)
            => source.Where(e => !e.IsDeleted.HasValue || !e.IsDeleted.Value);

        public static readonly Func<AppDbContext, int, int, IEnumerable<ApplicationDto>> ListPaged;

        public static readonly Func<AppDbContext, string, int, int, IEnumerable<ApplicationDto>> SearchByName;

        public static readonly Func<AppDbContext, string, ApplicationDto?> GetByName;

    }
}
