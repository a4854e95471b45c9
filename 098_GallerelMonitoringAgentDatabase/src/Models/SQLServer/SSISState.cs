/*
 * Carries the result of checking SSIS: whether a connection is available, the exception recorded
 * for it, and the folders and failed executions that were read.
 */
namespace Gallerel.MonitoringAgent.Database.Models.SQLServer
{
    using System;
    using System.Collections.Generic;
    using Gallerel.MonitoringAgent.Database.Models.SSIS;

    public class SSISState
    {
        public bool IsConnectionAvailable { get; set; }

        public Exception ConnectionException { get; set; }

        public List<Folder> Folders { get; set; }

        public List<Execution> FailedExecutions { get; set; }
    }
}
