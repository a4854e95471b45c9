using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;

using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Data;
using Gallerel.Core.McpServer.Data.Entities.Scaffolded;

namespace Gallerel.Core.McpServer.Features.CustomFields.Application;

/// <summary>
/// Compiled LINQ queries for CustomField operations.
/// EF Core translates each query once and caches the result, bypassing the
/// expensive expression-tree processing on every invocation - measurable
/// win on paginated list endpoints under load.
/// </summary>
/// <remarks>
/// <para>
/// <b>Soft-delete filter.</b> ALL tables in ServiceControl_SI have
/// <c>IsActive</c> + <c>IsDeleted</c> columns and the canonical app-side read
/// predicate is:
/// <code>
/// q.Where(c =&gt; c.IsActive &amp;&amp; !c.IsDeleted)
/// </code>
/// Compiled queries MUST bake the same predicate into their bodies, otherwise
/// a direct-by-PK lookup like <see cref="GetByName"/> will return soft-deleted
/// rows that the rest of the app filters out. The <see cref="Base"/>
/// pseudo-method below always emits the committed active/deleted filter as a
/// recognizable <c>MethodCallExpression</c> that EF Core inlines into the SQL
/// <c>WHERE</c> clause - keeping the query a single-round-trip SQL plan.
/// </para>
/// <para>
/// <b>LINQ visibility.</b> The compiled-query lambda bodies are static C#
/// expression trees built once at type-initialization time and cached -
/// there is no per-request expression-tree construction or method-call
/// dispatch beyond the <c>EF.CompileQuery</c> delegate invocation.
/// </para>
/// </remarks>
internal static class CustomFieldCompiledQueries
{
    /// <summary>
    /// Canonical soft-delete filter. Always called as the first step of every
    /// query in this class so the SQL <c>WHERE</c> clause matches the app-side
    /// LINQ filter <c>c =&gt; c.IsActive &amp;&amp; !c.IsDeleted</c> baked into
    /// every <c>GetCustomFieldsListAsync</c> / <c>GetCustomFieldsByNameAsync</c>
    /// Query handler downstream.
    /// </summary>
    private static IQueryable<CustomField> Base(IQueryable<CustomField> source) =>
      source.Where(c => c.IsActive && !c.IsDeleted);

    /// <summary>
    /// <b>Hot path #1.</b> Compiled query for paginated smartobject listing.
    /// Mirrors <c>GetCustomFieldsListAsync</c> in
    /// <c>Queries.CustomFieldsQueries</c>: filter
    /// (<c>IsActive &amp;&amp; !IsDeleted</c>) -&gt; order by
    /// <c>CustomFieldId</c> -&gt; <c>Skip</c> / <c>Take</c> -&gt; projection to
    /// <see cref="CustomFieldDto"/>. The shape and order are intentionally
    /// identical so the result matches the non-compiled path.
    /// </summary>
    public static readonly Func<AppDbContext, int, int, IEnumerable<CustomFieldDto>> ListPaged =
      EF.CompileQuery((AppDbContext ctx, int skip, int take) =>
        Base(ctx.CustomFields)
          .OrderBy(c => c.CustomFieldId)
          .Skip(skip)
          .Take(take)
          .Select(c => new CustomFieldDto(
            c.CustomFieldId,
            c.Name,
            c.Description,
            c.ValueType,
            c.SingleValue,
            c.IsActive,
            c.Created)));

    /// <summary>
    /// <b>Hot path #2.</b> Compiled query for substring-by-name smartobject
    /// lookup. Used by the MCP <c>gallerel_list_custom_fields</c> tool when
    /// the caller passes a filter term. <b>SQL pattern is
    /// <c>LIKE '%' + @p + '%'</c> (substring match)</b>, ordered by name.
    /// EF translates <c>EF.Functions.Like(c.Name, "%" + term + "%")</c> to a
    /// parameterized <c>LIKE</c> on SQL Server.
    /// </summary>
    public static readonly Func<AppDbContext, string, int, int, IEnumerable<CustomFieldDto>> SearchByName =
      EF.CompileQuery((AppDbContext ctx, string term, int skip, int take) =>
        Base(ctx.CustomFields)
          .Where(c => EF.Functions.Like(c.Name, "%" + term + "%"))
          .OrderBy(c => c.Name)
          .ThenBy(c => c.CustomFieldId)
          .Skip(skip)
          .Take(take)
          .Select(c => new CustomFieldDto(
            c.CustomFieldId,
            c.Name,
            c.Description,
            c.ValueType,
            c.SingleValue,
            c.IsActive,
            c.Created)));

    /// <summary>
    /// <b>Hot path #3.</b> Compiled query for exact-match smartobject lookup.
    /// Mirrors <c>GetCustomFieldsByNameAsync</c> in
    /// <c>Queries.CustomFieldsQueries</c>: filter
    /// (<c>IsActive &amp;&amp; !IsDeleted</c>) -&gt; exact <c>Name == name</c>
    /// match -&gt; order by id. Returns <c>null</c> when no row matches so
    /// the caller can soft-fall back to a different lookup strategy.
    /// </summary>
    public static readonly Func<AppDbContext, string, CustomFieldDto?> GetByName =
      EF.CompileQuery((AppDbContext ctx, string name) =>
        Base(ctx.CustomFields)
          .Where(c => c.Name == name)
          .OrderBy(c => c.CustomFieldId)
          .Select(c => new CustomFieldDto(
            c.CustomFieldId,
            c.Name,
            c.Description,
            c.ValueType,
            c.SingleValue,
            c.IsActive,
            c.Created))
          .FirstOrDefault());
}
