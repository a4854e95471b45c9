using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Contracts.DataContracts
{
    /// <summary>
    /// What an agent monitors, as the Monitoring Service reads it from the agent's Source operation.
    /// </summary>
    public class Source
    {
        public string Environment { get; set; }
        public string Server { get; set; }
        public string Version { get; set; }
        public string AgentType { get; set; }
        public List<Application> Applications { get; set; } = new List<Application>();
        public List<Category> Categories { get; set; } = new List<Category>();
        public List<Resource> Resources { get; set; } = new List<Resource>();
        public SourceExtensions Extensions { get; set; }
    }

    /// <summary>
    /// Flags; None, Metrics and DynamicValues keep the numbers the Monitoring Service reads.
    /// </summary>
    [Flags]
    public enum SourceExtensions
    {
        None = 0,
        Metrics = 1,
        DynamicValues = 2,
        Applications = 4,
        Categories = 8,
        RemoteConfiguration = 16,
        ProposedMessages = 32,
        ShowCathegories = 64
    }
}
