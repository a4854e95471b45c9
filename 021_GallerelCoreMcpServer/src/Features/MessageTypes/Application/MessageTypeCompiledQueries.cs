/*
 * Runs precompiled EF Core queries that read active, non-deleted message types and turn them into
 * MessageTypeDto rows. All three queries first pass through Base for that filter. ListPaged pages
 * through rows by id, SearchByName pages through substring matches on the name, and GetByName
 * returns a single row. Each delegate is compiled once and takes the context and its parameters on
 * every call.
 */
using Microsoft.EntityFrameworkCore;

using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Data;
using Gallerel.Core.McpServer.Data.Entities.Scaffolded;

namespace Gallerel.Core.McpServer.Features.MessageTypes.Application
{
    internal static class MessageTypeCompiledQueries
    {
        /// <summary>
        /// Ordering by id before Skip/Take keeps pages stable: skip 20, take 10 returns the 21st to
        /// 30th rows by id.
        /// </summary>
        public static readonly Func<AppDbContext, int, int, IEnumerable<MessageTypeDto>> ListPaged = EF.CompileQuery(
            (AppDbContext ctx, int skip, int take) => Base(ctx.MessageTypes)
                .OrderBy(m => m.MessageTypeId)
                .Skip(skip)
                .Take(take)
                .Select(m => new MessageTypeDto(
                    m.MessageTypeId,
                    m.Name,
                    m.Description,
                    m.IsActive,
                    m.Created,
                    m.DaysToKeepEvents,
                    m.DaysToKeepMessages,
                    m.DaysToKeepContext,
                    m.MessageEncodingType)));

        /// <summary>
        /// The term is wrapped in % on both sides, so it matches anywhere in the name, and any % or
        /// _ inside the term also acts as a LIKE wildcard. ThenBy on id keeps the order fixed among
        /// rows that share a name.
        /// </summary>
        public static readonly Func<AppDbContext, string, int, int, IEnumerable<MessageTypeDto>> SearchByName = EF.CompileQuery(
            (AppDbContext ctx, string term, int skip, int take) => Base(ctx.MessageTypes)
                .Where(m => EF.Functions.Like(m.Name, "%" + term + "%"))
                .OrderBy(m => m.Name)
                .ThenBy(m => m.MessageTypeId)
                .Skip(skip)
                .Take(take)
                .Select(m => new MessageTypeDto(
                    m.MessageTypeId,
                    m.Name,
                    m.Description,
                    m.IsActive,
                    m.Created,
                    m.DaysToKeepEvents,
                    m.DaysToKeepMessages,
                    m.DaysToKeepContext,
                    m.MessageEncodingType)));

        /// <summary>
        /// When several active rows share a name, ordering by id makes FirstOrDefault return the
        /// lowest id. It returns null when no row matches.
        /// </summary>
        public static readonly Func<AppDbContext, string, MessageTypeDto?> GetByName = EF.CompileQuery(
            (AppDbContext ctx, string name) => Base(ctx.MessageTypes)
                .Where(m => m.Name == name)
                .OrderBy(m => m.MessageTypeId)
                .Select(m => new MessageTypeDto(
                    m.MessageTypeId,
                    m.Name,
                    m.Description,
                    m.IsActive,
                    m.Created,
                    m.DaysToKeepEvents,
                    m.DaysToKeepMessages,
                    m.DaysToKeepContext,
                    m.MessageEncodingType))
                .FirstOrDefault());

        /// <summary>
        /// Every query here applies this filter, so inactive or soft-deleted rows never reach
        /// callers.
        /// </summary>
        static IQueryable<MessageType> Base(IQueryable<MessageType> source) =>
            source.Where(m => m.IsActive && !m.IsDeleted);
    }
}
