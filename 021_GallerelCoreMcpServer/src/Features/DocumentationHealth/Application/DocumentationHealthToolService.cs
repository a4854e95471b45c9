/*
 * Turns documentation health findings into a wire report. GetAsync validates an optional rule name
 * and an optional document-type byte. Bad input returns a message string instead of throwing. The
 * parsed filters go through the source, which simply forwards them to the health manager. Each
 * finding becomes a flat row, and the rows are also counted per rule, so callers get both the
 * detail and a summary from one read.
 */
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Core.McpServer.Features.DocumentationHealth.Application;

/// <summary>
/// The documentation health report shaped for the wire: one row per unhealthy document and
/// the same read grouped by rule.
/// </summary>
public record DocumentationHealthFindingDto(
    string Rule,
    int ArticleId,
    string Title,
    string Slug,
    byte DocumentType,
    string Detail,
    DateTime Changed,
    DateTime Created);

/// <summary>
/// Total equals the number of findings. CountsByRule has a key only for rules that appear among
/// them.
/// </summary>
public record DocumentationHealthReportDto(
    int Total,
    IReadOnlyDictionary<string, int> CountsByRule,
    IReadOnlyList<DocumentationHealthFindingDto> Findings);

/// <summary>
/// Hands back what the documentation health manager computes.
/// </summary>
public sealed class ManagerDocumentationHealthSource : IDocumentationHealthSource
{
    private readonly DocumentationHealthManager _manager;

    public ManagerDocumentationHealthSource(DocumentationHealthManager manager)
    {
        _manager = manager;
    }

    public List<DocumentationHealthFinding> GetFindings(DocumentationHealthRule? rule, ArticleDocumentType? documentType)
    {
        return _manager.GetFindings(rule, documentType);
    }
}

/// <summary>
/// Builds the documentation health report for the wire.
/// </summary>
public sealed class DocumentationHealthToolService : IDocumentationHealthToolService
{
    private readonly IDocumentationHealthSource _source;

    public DocumentationHealthToolService(IDocumentationHealthSource source)
    {
        _source = source;
    }

    public Task<object> GetAsync(string rule, byte? documentType, CancellationToken ct = default)
    {
        DocumentationHealthRule? parsedRule = null;

        if (!string.IsNullOrWhiteSpace(rule))
        {
            // The rule name is matched case-insensitively after trimming. Enum.TryParse also
            // accepts numeric text, so IsDefined rejects a number that names no rule, such as
            // "42".
            if (!Enum.TryParse<DocumentationHealthRule>(rule.Trim(), ignoreCase: true, out var known) ||
                !Enum.IsDefined(known))
            {
                // The error lists the valid rule names so the caller can retry.
                return Task.FromResult<object>(
                    $"Unknown rule '{rule}'. Use one of: {string.Join(", ", Enum.GetNames<DocumentationHealthRule>())}.");
            }

            parsedRule = known;
        }

        ArticleDocumentType? parsedType = null;

        if (documentType is not null)
        {
            // The byte is cast first and then checked, because casting any byte to the enum
            // succeeds even when no member has that value.
            if (!Enum.IsDefined((ArticleDocumentType)documentType.Value))
            {
                return Task.FromResult<object>("Invalid documentType. Use 0=Article, 1=Snippet, 2=Template or 3=DocumentProfile.");
            }

            parsedType = (ArticleDocumentType)documentType.Value;
        }

        ct.ThrowIfCancellationRequested();

        // A null list from the source becomes an empty report with Total 0 and no counts.
        var findings = _source.GetFindings(parsedRule, parsedType) ?? [];

        var rows = findings
            .Select(f => new DocumentationHealthFindingDto(
                f.Rule.ToString(),
                f.ArticleId,
                f.Title,
                f.Slug ?? string.Empty,
                (byte)f.DocumentType,
                f.Detail,
                f.Changed,
                f.Created))
            .ToList();

        // Keys are the rule names as strings. For example, two rows of one rule and one of another
        // give Total 3 and counts of 2 and 1.
        var countsByRule = rows
            .GroupBy(f => f.Rule)
            .ToDictionary(g => g.Key, g => g.Count());

        return Task.FromResult<object>(new DocumentationHealthReportDto(rows.Count, countsByRule, rows));
    }
}
