namespace Gallerel.Agent.Azure.Models.Data
{
    /// <summary>
    /// A named Application Insights (Kusto) query.
    /// </summary>
    public class KustoQuery
    {
        public bool Visible { get; set; } = true;
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string ExecuteCommand { get; set; }
    }
}
