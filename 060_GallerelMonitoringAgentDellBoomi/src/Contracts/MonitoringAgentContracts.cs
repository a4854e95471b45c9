namespace Gallerel.Libraries.Contracts.MonitoringAgent.Pull
{
    /// <summary>
    /// A category of the resources an agent reports.
    /// </summary>
    public class Category
    {
        public int CategoryId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }
    }

    /// <summary>
    /// A resource an agent reports.
    /// </summary>
    public class Resource
    {
    }

    /// <summary>
    /// An application an agent reports resources under.
    /// </summary>
    public class Application
    {
    }
}
