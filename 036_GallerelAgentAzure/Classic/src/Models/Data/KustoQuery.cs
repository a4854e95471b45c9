namespace Gallerel.Agent.Azure.Models.Data
{
    /// <summary>
    /// A named Application Insights (Kusto) query.
    /// </summary>
    public class KustoQuery
    {
    }
}
