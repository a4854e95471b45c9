/*
 * Produces SQL Server results from the worker items built by the peasant factory given to Init,
 * asking each RequestSqlServerWorkerItem in turn for its resources and passing the source manager
 * it needs.
 */
using System.Collections.Generic;
using Gallerel.MonitoringAgent.Database.Models;
using Gallerel.MonitoringAgent.Database.Models.Settings;
using Gallerel.MonitoringAgent.Database.Models.Settings.Comparers;
using Gallerel.MonitoringAgent.Database.Models.Settings.SqlServer;
using Gallerel.MonitoringAgent.Database.WorkerItems;

namespace Gallerel.MonitoringAgent.Database.Managers
{
    public class SqlServerPartialManager : PartialManagerBase<ExtendedServiceSettings, SqlServerSettings>
    {
        public SqlServerPartialManager(ExtendedServiceSettings settings, ISourceManager sourceManager) : base(settings, sourceManager, new UniqueIdentifierComparer())
        {
        }

        public override List<ResourcesApplications> GetPartialSource()
        {
            var result = new List<ResourcesApplications>();

            // GetWorkItems casts every stored worker item, so all must be
            // RequestSqlServerWorkerItem; without a factory at Init there are none and the result
            // is empty.
            foreach (var workerSqlServer in this.GetWorkItems<RequestSqlServerWorkerItem>())
            {
                result.Add(workerSqlServer.GetResources(_sourceManager));
            }

            return result;
        }
    }
}
