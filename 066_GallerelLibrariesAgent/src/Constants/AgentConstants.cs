namespace Gallerel.Libraries.Agent.Constants;

/// <summary>
/// Values the agents' settings forms compare the evaluation type select with.
/// </summary>
public static class AgentConstants
{
    /// <summary>
    /// Evaluation type values (Fixed 1, Percent 2, ComesFirst 3) for showing the count and quota fields.
    /// </summary>
    public static class CountRequiredValue
    {
        public const int CountOrQuotaOrTimeSpan = 1;
        public const int QuotaRequired = 2;
        public const int QuotaOrTimeSpan = 3;
    }
}
