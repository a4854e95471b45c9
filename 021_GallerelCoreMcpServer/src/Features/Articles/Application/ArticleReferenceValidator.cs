/*
 * Checks tag and custom-value ids against the database before a save and throws
 * InvalidOperationException with a readable message when any id is rejected. Each call opens its
 * own context from the factory and disposes it in a finally block, so no database state is kept
 * between calls. Tag ids only need to exist and be live. Custom-value ids are fetched in
 * parameterized chunks through one raw SQL query that also reports, for each value, whether it is
 * a configuration row and where it is already linked. A null list skips a check, and any
 * non-positive id fails before the database is queried.
 */
using System.Data;
using System.Globalization;

using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;

using Gallerel.Core.McpServer.Data;
using Gallerel.Core.McpServer.Data.Entities.Scaffolded;

namespace Gallerel.Core.McpServer.Features.Articles.Application;

/// <summary>
/// Validates reference ids before a document is saved, so a bad id fails loudly instead of persisting silently. This protects every document
/// type and every write surface.
/// </summary>
internal sealed class ArticleReferenceValidator : IArticleReferenceValidator
{
    private IDbContextFactory<AppDbContext> _factory;
    /// <summary>
    /// Caps the parameters in one IN list; 2,500 ids run as three queries of 1,000, 1,000 and 500.
    /// </summary>
    private const int IdsPerQuery = 1000;
    private const string AssignmentQuery = """
        SELECT CV.[CustomValueId], CMD.[DataType],
            CAST(CASE WHEN (CMD.[DataType] = 6 AND ISNULL(CV.[Description], N'') = N'Default table layout')
                OR (CMD.[DataType] = 14 AND ISNULL(CV.[Description], N'') = N'Image field options') THEN 1 ELSE 0 END AS BIT) AS [IsConfigurationRow],
            CAST(CASE WHEN EXISTS (SELECT 1 FROM [dbo].[CustomFieldsInArticles] L WHERE L.[CustomValueId] = CV.[CustomValueId] AND L.[ArticleId] = @articleId)
                THEN 1 ELSE 0 END AS BIT) AS [IsLinkedToThisArticle],
            CAST(CASE WHEN EXISTS (SELECT 1 FROM [dbo].[CustomFieldsInArticles] L WHERE L.[CustomValueId] = CV.[CustomValueId] AND (@articleId IS NULL OR L.[ArticleId] <> @articleId))
                OR EXISTS (SELECT 1 FROM [dbo].[CustomFieldsInBPMs] L WHERE L.[CustomValueId] = CV.[CustomValueId])
                OR EXISTS (SELECT 1 FROM [dbo].[CustomFieldsInC4Diagrams] L WHERE L.[CustomValueId] = CV.[CustomValueId])
                OR EXISTS (SELECT 1 FROM [dbo].[CustomFieldsInContracts] L WHERE L.[CustomValueId] = CV.[CustomValueId])
                OR EXISTS (SELECT 1 FROM [dbo].[CustomFieldsInDomains] L WHERE L.[CustomValueId] = CV.[CustomValueId])
                OR EXISTS (SELECT 1 FROM [dbo].[CustomFieldsInEndPoints] L WHERE L.[CustomValueId] = CV.[CustomValueId])
                OR EXISTS (SELECT 1 FROM [dbo].[CustomFieldsInIntegrations] L WHERE L.[CustomValueId] = CV.[CustomValueId])
                OR EXISTS (SELECT 1 FROM [dbo].[CustomFieldsInMaps] L WHERE L.[CustomValueId] = CV.[CustomValueId])
                OR EXISTS (SELECT 1 FROM [dbo].[CustomFieldsInMessageTypes] L WHERE L.[CustomValueId] = CV.[CustomValueId])
                OR EXISTS (SELECT 1 FROM [dbo].[CustomFieldsInResources] L WHERE L.[CustomValueId] = CV.[CustomValueId])
                OR EXISTS (SELECT 1 FROM [dbo].[CustomFieldsInServices] L WHERE L.[CustomValueId] = CV.[CustomValueId])
                OR EXISTS (SELECT 1 FROM [dbo].[CustomFieldsInSystems] L WHERE L.[CustomValueId] = CV.[CustomValueId])
                THEN 1 ELSE 0 END AS BIT) AS [IsLinkedToAnotherItem]
        FROM [dbo].[CustomValues] CV
        LEFT JOIN [dbo].[CustomMetaDatas] CMD ON CMD.[CustomMetaDataId] = CV.[CustomMetaDataId]
        WHERE CV.[IsActive] = 1 AND CV.[IsDeleted] = 0 AND CV.[CustomValueId] IN ({0})
        """;

    public ArticleReferenceValidator(IDbContextFactory<AppDbContext> factory)
    {
        _factory = factory;
    }

    public async Task ValidateTagIdsAsync(IReadOnlyList<int> tagIds, CancellationToken ct)
    {
        if (tagIds is null) return;

        // Duplicates are removed so the count comparison below matches one row per id; [5, 5]
        // checks as [5].
        List<int> distinctIds = tagIds.Distinct().ToList();
        if (distinctIds.Any(static id => id <= 0))
        {
            throw new InvalidOperationException("All tagIds must be positive integers.");
        }

        var db = await _factory.CreateDbContextAsync(ct);
        try
        {
            // An empty list still runs this query and passes, because both counts are zero.
            List<int> existing = await db.ArticleTags.Where(t => t.IsActive && !t.IsDeleted && distinctIds.Contains(t.ArticleTagId)).Select(t => t.ArticleTagId).ToListAsync(ct);
            // Fewer matches than ids means at least one id is unknown, inactive or deleted. The
            // message does not say which one.
            if (existing.Count != distinctIds.Count)
            {
                throw new InvalidOperationException("One or more tagIds do not exist or are not active.");
            }
        }
        finally
        {
            if (db is not null) await db.DisposeAsync();
        }
    }

    /// <summary>
    /// The articleId parameter is the document being saved, or null for a new one. A value it
    /// already holds may be kept even if other items share it.
    /// </summary>
    public async Task ValidateCustomValueIdsAsync(IReadOnlyList<int> customValueIds, int? articleId, CancellationToken ct)
    {
        if (customValueIds is null) return;

        List<int> distinctIds = customValueIds.Distinct().ToList();
        if (distinctIds.Any(static id => id <= 0))
        {
            throw new InvalidOperationException("All customValueIds must be positive integers.");
        }
        // Unlike the tag check, an empty list returns here without opening a context.
        if (distinctIds.Count is 0) return;

        var db = await _factory.CreateDbContextAsync(ct);
        try
        {
            var rows = new List<CustomValueAssignmentRow>(distinctIds.Count);
            foreach (int[] chunk in distinctIds.Chunk(IdsPerQuery))
            {
                // Parameter names restart at @v0 in each chunk. This is safe because each chunk
                // runs as its own query.
                List<SqlParameter> parameters = chunk.Select(static (id, index) => new SqlParameter($"@v{index}", SqlDbType.Int) { Value = id }).ToList();
                var sql = string.Format(CultureInfo.InvariantCulture, AssignmentQuery, string.Join(", ", parameters.Select(p => p.ParameterName)));
                // The articleId parameter is appended after the value parameters, so every chunk
                // query can use it.
                rows.AddRange(await db.Database.SqlQueryRaw<CustomValueAssignmentRow>(sql, [.. parameters, new SqlParameter("@articleId", SqlDbType.Int) { Value = (object?)articleId ?? DBNull.Value },]).ToListAsync(ct));
            }

            // Each id must name a value that exists and is live.
            if (rows.Count != distinctIds.Count)
            {
                throw new InvalidOperationException("One or more customValueIds do not exist or are not active.");
            }

            // The ids are sorted so the message lists them in a stable order.
            List<int> configurationRows = rows.Where(static r => r.IsConfigurationRow).Select(static r => r.CustomValueId).Order().ToList();
            // A non-selection value is rejected only when another item holds it and this article
            // does not. For example, value 42 linked only to a BPM fails for article 7, but passes
            // once article 7 also links it.
            List<int> linkedElsewhere = rows.Where(static r => !r.IsConfigurationRow && !IsSelection(r.DataType) && r.IsLinkedToAnotherItem && !r.IsLinkedToThisArticle)
                .Select(static r => r.CustomValueId).Order().ToList();

            if (configurationRows.Count is 0 && linkedElsewhere.Count is 0)
            {
                return;
            }

            var problems = new List<string>();
            if (configurationRows.Count > 0)
            {
                problems.Add("customValueIds " + string.Join(", ", configurationRows) + ": a definition's configuration row (a Table's \"Default table layout\" or an Image's \"Image field options\"), not a value a document can hold.");
            }
            if (linkedElsewhere.Count > 0)
            {
                problems.Add("customValueIds " + string.Join(", ", linkedElsewhere) + ": already linked to another item. Only Select, MultiSelect and CheckBox values are shared choices; any other value belongs to the one item that holds it.");
            }

            // Both kinds of problem are reported together in one exception, so the caller sees
            // every rejected id at once.
            throw new InvalidOperationException(string.Join(" ", problems) + " Nothing was saved.");
        }
        finally
        {
            if (db is not null) await db.DisposeAsync();
        }
    }

    /// <summary>True for the Select, MultiSelect and CheckBox data types, which are the only values an item may share.</summary>
    static bool IsSelection(int? dataType)
    {
        return dataType is 3
                                 or 4
                                 or 5;
    }

    /// <summary>
    /// Receives the raw query's columns by name. DataType is nullable because the metadata join is
    /// a LEFT JOIN.
    /// </summary>
    sealed class CustomValueAssignmentRow
    {
        public int CustomValueId { get; init; }

        public int? DataType { get; init; }

        public bool IsConfigurationRow { get; init; }

        public bool IsLinkedToThisArticle { get; init; }

        public bool IsLinkedToAnotherItem { get; init; }
    }
}
