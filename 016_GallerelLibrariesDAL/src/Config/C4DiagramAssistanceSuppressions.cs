/*
 * Stores and reads suppressions of C4 diagram-assistance rules, keyed by a diagram set and
 * optionally narrowed to a diagram or a repository entity. Both methods read raw rows into a
 * private row class and convert each one through Map into the public
 * C4DiagramAssistanceSuppression model.
 */
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.DAL.Config;

/// <summary>
/// Handles all database interactions for the cnfg_C4DiagramAssistanceSuppressions table.
/// </summary>
public class C4DiagramAssistanceSuppressions : DataAccess
{
    /// <summary>
    /// The base currentUser is not used by these methods; UpsertAsync takes its own domainUser
    /// argument instead.
    /// </summary>
    public C4DiagramAssistanceSuppressions(string connectionString, string currentUser) : base(connectionString, currentUser)
    {
    }

    /// <summary>
    /// The nullable diagram and repository entity arguments are sent as null when absent, and
    /// expiresUtc defaults to null.
    /// </summary>
    public virtual async Task<C4DiagramAssistanceSuppression> UpsertAsync(
        int setId,
        int? diagramId,
        int? repositoryEntityType,
        int? repositoryEntityId,
        string ruleId,
        C4DiagramAssistanceSuppressionType suppressionType,
        string reason,
        string domainUser,
        Guid correlationId,
        DateTime? expiresUtc = null)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@c4DiagramSetId", setId);
        parameters.Add("@c4DiagramId", diagramId);
        parameters.Add("@repositoryEntityType", repositoryEntityType);
        parameters.Add("@repositoryEntityId", repositoryEntityId);
        parameters.Add("@ruleId", ruleId);
        // The enum is sent by name, e.g. User as "User", and Map parses that name back.
        parameters.Add("@suppressionType", suppressionType.ToString());
        parameters.Add("@reason", reason);
        parameters.Add("@expiresUtc", expiresUtc);
        parameters.Add("@domainUser", domainUser);
        parameters.Add("@correlationId", correlationId);

        // Reads into the private row class first so that the suppression type is converted by Map,
        // not during materialization.
        var row = await QuerySingleAsync<C4DiagramAssistanceSuppressionRow>(
            parameters,
            "cnfg_C4DiagramAssistanceSuppressions_Upsert");

        return Map(row);
    }

    public virtual async Task<List<C4DiagramAssistanceSuppression>> SelectBySetIdAsync(int setId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@c4DiagramSetId", setId);

        var rows = await QueryAsync<C4DiagramAssistanceSuppressionRow>(
            parameters,
            "cnfg_C4DiagramAssistanceSuppressions_SelectBySet");

        // Each row is converted by Map; none of the returned models gets a set id, because the row
        // class has none.
        return rows.Select(Map).ToList();
    }

    private static C4DiagramAssistanceSuppression Map(C4DiagramAssistanceSuppressionRow row)
    {
        return new C4DiagramAssistanceSuppression
        {
            C4DiagramId = row.C4DiagramId,
            RepositoryEntityType = row.RepositoryEntityType,
            RepositoryEntityId = row.RepositoryEntityId,
            RuleId = row.RuleId,
            SuppressionType = Enum.TryParse<C4DiagramAssistanceSuppressionType>(row.SuppressionType, ignoreCase: true, out var type)
                ? type
                : C4DiagramAssistanceSuppressionType.User,
            Reason = row.Reason,
            CreatedBy = row.CreatedBy ?? string.Empty,
            Created = row.Created,
            ChangedBy = row.ChangedBy ?? string.Empty,
            Changed = row.Changed,
            ExpiresUtc = row.ExpiresUtc
        };
    }

    private sealed class C4DiagramAssistanceSuppressionRow
    {
        public int? C4DiagramId { get; set; }
        public int? RepositoryEntityType { get; set; }
        public int? RepositoryEntityId { get; set; }
        public string RuleId { get; set; } = string.Empty;
        /// <summary>
        /// Kept as a string so that any stored value can be read; the conversion to the enum
        /// happens in Map.
        /// </summary>
        public string SuppressionType { get; set; } = string.Empty;
        public string? Reason { get; set; }
        public DateTime? ExpiresUtc { get; set; }
        public string? CreatedBy { get; set; }
        public DateTime Created { get; set; }
        public string? ChangedBy { get; set; }
        public DateTime Changed { get; set; }
    }
}
