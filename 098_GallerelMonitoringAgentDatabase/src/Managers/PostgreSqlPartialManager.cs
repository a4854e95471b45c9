/*
 * Produces PostgreSQL monitoring results by running ProcessSqlServer for every enabled settings
 * entry in parallel through GetUsingMultiThreads. Each run creates an Application, checks the
 * connection, runs the configured statements through the helper and combines both outcomes into
 * one ResourcesApplications that also carries the Application.
 */
using System.Collections.Generic;
using Gallerel.MonitoringAgent.Database.Helpers;
using Gallerel.MonitoringAgent.Database.Models;
using Gallerel.MonitoringAgent.Database.Models.Settings;
using Gallerel.MonitoringAgent.Database.Models.Settings.Comparers;
using Gallerel.MonitoringAgent.Database.Models.Settings.PostgreSql;

namespace Gallerel.MonitoringAgent.Database.Managers
{
    public class PostgreSqlPartialManager : PartialManagerBase<ExtendedServiceSettings, PostgreSqlSettings>
    {
        public PostgreSqlPartialManager(ExtendedServiceSettings settings, ISourceManager sourceManager) : base(settings, sourceManager, new UniqueIdentifierComparer())
        {
        }

        public override List<ResourcesApplications> GetPartialSource()
        {
            return this.GetUsingMultiThreads(ProcessSqlServer);
        }

        private ResourcesApplications ProcessSqlServer(PostgreSqlSettings postgreSql)
        {
            Libraries.Contracts.DataContracts.Application application = new()
            {
                Name = postgreSql.Name,
                ApplicationId = _sourceManager.GetNextApplicationId(),
                Description = postgreSql.Description,
            };

            // A new helper per call, so the parallel runs share no helper instance.
            PostgreSqlDatabaseHelper postgreSqlDatabaseHelper = new();

            var ping = postgreSqlDatabaseHelper.CheckConnection(postgreSql, application);
            var resourcesApplication = postgreSqlDatabaseHelper.SQLStatements(postgreSql, application);

            var result = ResourcesApplications.Create(ping, resourcesApplication);
            result.Applications.Add(application);

            return result;
        }
    }
}
