namespace Gallerel.Agent.Azure.Settings.CosmosDB;

/// <summary>
/// Monitoring script for Azure Cosmos DB.
///
/// Gallerel runs the Query (a Cosmos DB SQL query) against the container and expects the single
/// value the query returns, or a field named Status holding the Agent return code
/// (0 = OK, less than 0 = Error, greater than 0 = Warning).
///
/// Evaluation decides which of those the Agent looks for.
/// </summary>
public class CosmosDBMonitoringScript
{
    /// <summary>
    /// The three values Evaluation can take, as stored in the configuration file.
    /// </summary>
    public const string EvaluationThresholds = "Thresholds";

    /// <summary>
    /// Evaluation value for scripts whose returned object states OK, Warning or Error itself.
    /// </summary>
    public const string EvaluationHealth = "Health";

    /// <summary>
    /// Evaluation value for scripts that return a Status field read as an Agent return code.
    /// </summary>
    public const string EvaluationReturnCode = "ReturnCode";

    /// <summary>
    /// Field name the query must return when Evaluation is "ReturnCode".
    /// </summary>
    public const string ReturnCodeField = "Status";

    /// <summary>
    /// The Evaluation values with a plain text description, in display order.
    /// </summary>
    public static readonly IReadOnlyList<KeyValuePair<string, string>> EvaluationNames =
    [
        new(EvaluationThresholds, "Thresholds - compare the returned number against the thresholds"),
        new(EvaluationHealth, "Health - the returned object states OK, Warning or Error"),
        new(EvaluationReturnCode, "Return code - 0 = OK, less than 0 = Error, greater than 0 = Warning")
    ];

    /// <summary>
    /// Evaluation is matched case-insensitively; anything unrecognised falls back to Thresholds,
    /// the value an unset script takes anyway.
    /// </summary>
    public static string NormalizeEvaluation(string evaluation) =>
        EvaluationNames.FirstOrDefault(e => string.Equals(e.Key, evaluation?.Trim(),
            StringComparison.OrdinalIgnoreCase)).Key
        ?? EvaluationThresholds;

    /// <summary>
    /// Disabled scripts are kept in the configuration file but not run.
    /// </summary>
    public bool Enabled { get; set; } = true;
    public string DisplayName { get; set; } = string.Empty;
    public string DatabaseName { get; set; } = string.Empty;
    public string ContainerName { get; set; } = string.Empty;
    public string Query { get; set; } = string.Empty;
    /// <summary>
    /// Null means no warning threshold is set; only Thresholds evaluation compares against it.
    /// </summary>
    public int? WarningThreshold { get; set; } = null;
    public int? ErrorThreshold { get; set; } = null;
    /// <summary>
    /// Stored as free text; read it through NormalizeEvaluation so unknown or differently cased
    /// values still resolve to one of the three constants.
    /// </summary>
    public string Evaluation { get; set; } = EvaluationThresholds;
}
