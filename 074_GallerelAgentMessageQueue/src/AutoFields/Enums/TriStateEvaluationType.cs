namespace Gallerel.Agent.MessageQueue.AutoFields.Enums;

/// <summary>
/// The evaluation types of the settings form that show the count and quota fields; the numbers
/// are the values of the evaluation type select (MsmqEvaluationType).
/// </summary>
public enum TriStateEvaluationType
{
    MessageCountEvaluation = 1,
    MessagePercentageQuotaEvaluation = 2,
    MessageCountAndPercentageQuotaEvaluation = 3
}

/// <summary>
/// The journal's evaluation types (None 0, Percent 2) that show its quota fields.
/// </summary>
public enum SimpleEvaluationType
{
    MessagePercentageQuotaEvaluation = 2
}
