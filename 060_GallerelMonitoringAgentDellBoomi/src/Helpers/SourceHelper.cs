/*
 * Narrows a list of execution records to those of one process run on one atom within one folder
 * path, logging and rethrowing any failure.
 */
using log4net;
using Gallerel.MonitoringAgent.DellBoomi.App.Models;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi.ApiResult;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Helpers
{
    public static class SourceHelper   //NOSONAR
    {
        private static readonly ILog _logger = LogManager.GetLogger("Gallerel Monitoring Agent - (SourceHelper)");

        internal static List<ExecutionRecord> AllExcutionRecordsForProcess(Process process, List<ExecutionRecord> allExecutionRecords, Atom selectedAtom, string truncedProcessFolderFullPath)
        {
            try
            {
                List<ExecutionRecord> exeRecords = new();

                // A record is kept only when the process id, the atom id and the folder path all
                // match; this result replaces the empty list created above, so no match gives an
                // empty list.
                exeRecords = allExecutionRecords.Where(er => er.ProcessId == process.Id &&
                                                                                    er.AtomId == selectedAtom.Id &&
                                                                                    Gallerel.Libraries.Common.Generic.Strings.Compare(er.ExecutionFullFolderPath, truncedProcessFolderFullPath, true)).ToList();
                return exeRecords;
            }
            catch
            {
                _logger.Error($"ExcutionRecordsForProcess. Failed to get process execution records for Process:{process.Name}, Atom:{selectedAtom.Name}");
                // The bare throw keeps the original stack trace once the error has been logged.
                throw;
            }
        }
    }
}
