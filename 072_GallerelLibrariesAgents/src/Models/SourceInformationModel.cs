/*
 * Carries what the README writer shows about a started agent: its identity, folder, environment,
 * debug flag, version and connections.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Agents.Models
{
    public class SourceInformationModel
    {
        public string AgentType { get; set; }
        public string MachineName { get; set; }
        public string LastStarted { get; set; }
        public string Folder { get; set; }
        public string Environment { get; set; }
        public bool DebugFlag { get; set; }
        public string Version { get; set; }
        public List<SourceInformationConnection> Connections { get; set; }

        public SourceInformationModel()
        {
            // Created non-null so the helper can add connections without a null check.
            Connections = new List<SourceInformationConnection>();
        }
    }
}
