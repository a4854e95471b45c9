namespace Gallerel.MonitoringAgent.Database.Models.SQLServer
{
    using System;

    using Gallerel.MonitoringAgent.Database.Models.Settings;

    /// <summary>
    /// Pairs a statement with the outcome of running it: a return value, a text result and an
    /// exception.
    /// </summary>
    public class SqlStatementResult
    {
        public int ReturnValue { get; set; }

        public string Result { get; set; }

        public Exception Exception { get; set; }

        public SqlStatement Statement { get; set; }
    }
}
