namespace Gallerel.MonitoringAgent.Mule.Models.Data
{
    /// <summary>
    /// An application as the agent application on a Mule 3.x runtime lists it (GET applications).
    /// </summary>
    public class MuleApplication
    {
        public string Name { get; set; }

        public bool Stopped { get; set; }
    }

    /// <summary>
    /// An inbound or outbound endpoint of an application (GET application/{name}/endpoints).
    /// </summary>
    public class MuleEndPoint
    {
        public string Name { get; set; }

        public string Address { get; set; }

        public bool Connected { get; set; }
    }

    /// <summary>
    /// A connector of an application (GET application/{name}/connectors).
    /// </summary>
    public class MuleConnector
    {
        public string Name { get; set; }

        public bool Started { get; set; }
    }
}
