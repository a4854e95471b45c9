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
