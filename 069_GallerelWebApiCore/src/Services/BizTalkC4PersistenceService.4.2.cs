/*
 * Turns BizTalk filter expressions into lists of criteria, tests topology nodes against those
 * criteria, and logs filters that could not be resolved. TryParseSupportedFilterExpression accepts
 * only flat AND-joined clauses and explains each rejection through its issue text. Each criterion
 * it builds can then be checked by MatchesFilterCriterion against a receive port or orchestration
 * node, by name or by type. LogFilterResolutionIssue writes the issue text at warning level when
 * the result was ambiguous and at debug level otherwise.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Formats.Tar;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Dapper;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Models.BizTalk;
using Gallerel.Libraries.Models.C4;
using Gallerel.Libraries.Plugins.BizTalk.Models;
using Gallerel.Libraries.Plugins.BizTalk.Services;
using Gallerel.Libraries.Utils;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services;

public partial class BizTalkC4PersistenceService : IBizTalkC4PersistenceService
{
    private static bool TryParseSupportedFilterExpression(
        string filterExpression,
        out List<FilterCriterion> criteria,
        out string issue)
    {
        // Both outputs must be assigned before any return. If a later clause fails, the list still
        // holds the criteria added for earlier clauses, so callers should go by the return value.
        criteria = [];
        issue = string.Empty;

        if (string.IsNullOrWhiteSpace(filterExpression))
        {
            issue = "Skipped filter-derived connector: filter expression was empty.";
            return false;
        }

        var normalizedExpression = filterExpression.Trim();
        // Parentheses, or a standalone OR or NOT in any letter case, reject the whole expression.
        // The word boundaries keep a token such as ORDER from matching.
        if (normalizedExpression.Contains('(')
            || normalizedExpression.Contains(')')
            || Regex.IsMatch(normalizedExpression, @"\bOR\b", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase)
            || Regex.IsMatch(normalizedExpression, @"\bNOT\b", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase))
        {
            issue = string.Create(CultureInfo.InvariantCulture, $"Skipped filter-derived connector: unsupported filter syntax '{filterExpression}'.");
            return false;
        }

        // Splits only on an AND with whitespace on both sides, in any letter case. For example, "A
        // == 'x' and B == 'y'" becomes two clauses. Blank pieces are dropped.
        var clauses = Regex.Split(normalizedExpression, @"\s+AND\s+", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase)
            .Where(clause => !string.IsNullOrWhiteSpace(clause))
            .ToList();

        if (clauses.Count == 0)
        {
            issue = string.Create(CultureInfo.InvariantCulture, $"Skipped filter-derived connector: filter expression '{filterExpression}' contained no supported clauses.");
            return false;
        }

        foreach (var clause in clauses)
        {
            // The first clause that fails the pattern aborts the parse. A matching clause supplies
            // named property and value groups.
            var match = SupportedFilterClauseRegex.Match(clause);
            if (!match.Success)
            {
                issue = string.Create(CultureInfo.InvariantCulture, $"Skipped filter-derived connector: unsupported filter clause '{clause}' in '{filterExpression}'.");
                return false;
            }

            // The normalized property name must map to a source kind and a criterion kind, or the
            // expression is rejected.
            var propertyToken = NormalizeFilterPropertyName(match.Groups["property"].Value);
            if (!TryMapFilterProperty(propertyToken, out var sourceKind, out var criterionKind))
            {
                issue = string.Create(CultureInfo.InvariantCulture, $"Skipped filter-derived connector: unsupported filter property '{propertyToken}' in '{filterExpression}'.");
                return false;
            }

            // A value that is blank once unquoted makes the clause unusable, so the whole
            // expression is skipped.
            var value = UnquoteFilterValue(match.Groups["value"].Value);
            if (string.IsNullOrWhiteSpace(value))
            {
                issue = string.Create(CultureInfo.InvariantCulture, $"Skipped filter-derived connector: filter clause '{clause}' in '{filterExpression}' had no value.");
                return false;
            }

            criteria.Add(new FilterCriterion(sourceKind, criterionKind, value));
        }

        // Reaching this point means every clause added one criterion.
        return criteria.Count > 0;
    }

    /// <summary>
    /// A receive-port criterion only matches ReceivePort nodes, and an orchestration criterion only
    /// matches Orchestration nodes, comparing the node type without regard to case. Other source
    /// kinds skip this check.
    /// </summary>
    private static bool MatchesFilterCriterion(BizTalkTopologyNodeDto candidate, FilterCriterion criterion)
    {
        if (criterion.SourceKind == FilterSourceKind.ReceivePort &&
            !string.Equals(candidate.NodeType, "ReceivePort", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        if (criterion.SourceKind == FilterSourceKind.Orchestration &&
            !string.Equals(candidate.NodeType, "Orchestration", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // Name compares the node label. Type takes the first non-blank property in the order
        // listed, and that order differs for receive ports and orchestrations. Any other kind
        // yields null.
        var candidateValue = criterion.Kind switch
        {
            FilterCriterionKind.Name => candidate.Label,
            FilterCriterionKind.Type => criterion.SourceKind == FilterSourceKind.ReceivePort
                ? Gallerel.Libraries.Core.BizTalkTopologyLabelHelper.FirstNonBlank(
                    candidate.Properties?.GetValueOrDefault("ReceivePortType"),
                    candidate.Properties?.GetValueOrDefault("PortType"),
                    candidate.Properties?.GetValueOrDefault("Type"),
                    candidate.Properties?.GetValueOrDefault("FullName"))
                : Gallerel.Libraries.Core.BizTalkTopologyLabelHelper.FirstNonBlank(
                    candidate.Properties?.GetValueOrDefault("FullName"),
                    candidate.Properties?.GetValueOrDefault("ServiceType"),
                    candidate.Properties?.GetValueOrDefault("OrchestrationType"),
                    candidate.Properties?.GetValueOrDefault("Type")),
            _ => null
        };

        // Compares ordinally, ignoring case, so "MyPort" matches "myport".
        if (!string.IsNullOrWhiteSpace(candidateValue) &&
            candidateValue.Equals(criterion.Value, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // As a fallback, a receive-port type criterion also matches any entry of the
        // semicolon-separated ReceiveLocationTypes property. For example, "FILE; MSMQ" matches
        // "msmq".
        if (criterion.SourceKind == FilterSourceKind.ReceivePort &&
            criterion.Kind == FilterCriterionKind.Type)
        {
            var receiveLocationTypes = candidate.Properties?.GetValueOrDefault("ReceiveLocationTypes");
            if (!string.IsNullOrWhiteSpace(receiveLocationTypes))
            {
                return receiveLocationTypes
                    .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    .Any(value => value.Equals(criterion.Value, StringComparison.OrdinalIgnoreCase));
            }
        }

        return false;
    }

    /// <summary>
    /// Uses the topology's application name as the subject key. Ambiguous results are logged as
    /// warnings, while plain skips go to debug output.
    /// </summary>
    private void LogFilterResolutionIssue(
        BizTalkTopologyGraphDto topology,
        BizTalkTopologyNodeDto sendTarget,
        string filterExpression,
        string issue,
        bool isAmbiguous)
    {
        if (isAmbiguous)
        {
            _logger.LogWarning(
                "{Issue} Target={TargetId} Subject={SubjectKey} Filter={FilterExpression}",
                issue,
                sendTarget.Id,
                topology.ApplicationName,
                filterExpression);
        }
        else
        {
            _logger.LogDebug(
                "{Issue} Target={TargetId} Subject={SubjectKey} Filter={FilterExpression}",
                issue,
                sendTarget.Id,
                topology.ApplicationName,
                filterExpression);
        }
    }
}
