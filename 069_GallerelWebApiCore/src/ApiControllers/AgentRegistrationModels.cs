namespace Gallerel.WebApiCore.ApiControllers
{
    /// <summary>
    /// Registration request sent by a Monitor agent.
    /// </summary>
    public sealed class AgentRegistrationRequest
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string ServiceURL { get; set; }

        public int? PollingInterval { get; set; }

        public bool? AuthenticationEnabled { get; set; }

        public string AuthenticationKey { get; set; }

        public string InstallationPath { get; set; }
    }

    /// <summary>
    /// Registration result returned to the agent: the MonitorAgentId the agent keeps,
    /// and whether the record was created.
    /// </summary>
    public sealed class AgentRegistrationResult
    {
        public int MonitorAgentId { get; set; }

        public bool Created { get; set; }
    }
}
