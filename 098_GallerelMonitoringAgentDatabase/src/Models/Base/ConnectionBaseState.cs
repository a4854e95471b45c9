using System.Collections.Generic;
using Gallerel.MonitoringAgent.Database.Models.SQLServer;

namespace Gallerel.MonitoringAgent.Database.Models.Base
{
    /// <summary>
    /// What one pass over a connection found: whether it opened, why not, and the statement results.
    /// </summary>
    public class ConnectionBaseState
    {
        public bool IsConnectionAvailable { get; set; }

        public string IsConnectionAvailableLogText { get; set; }

        public List<SqlStatementResult> SqlStatements { get; set; } = new List<SqlStatementResult>();
    }
}
