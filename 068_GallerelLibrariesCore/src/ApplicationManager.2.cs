/*
 * Exposes application records through one Applications context, mostly by forwarding each call.
 * The "All" and "Active" listing and counting pairs differ only in the boolean first argument:
 * true for the All variants and false for the Active ones. Save picks Insert or Update by whether
 * ApplicationId is null, and Restore reuses Save. Name availability is computed from a name lookup
 * rather than from a dedicated query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Core.Interfaces;

namespace Gallerel.Libraries.Core
{
    public class ApplicationManager : BaseManager
    {
        /// <summary>
        /// Created in the constructor with the same credentials as the base manager and shared by
        /// every call.
        /// </summary>
        private readonly Applications _applicationContext;

        public ApplicationManager(string connectionString, string domainUser) : base(connectionString, domainUser)
        {
            _applicationContext = new Applications(connectionString, domainUser);
        }

        public IList<Application> GetAll()
        {
            return _applicationContext.SelectAll(true);
        }

        public IList<Application> GetAllActive()
        {
            return _applicationContext.SelectAll();
        }

        public IList<Application> GetAll(int numberOfItems, int page, string? filter = "", string? sourceIds = "", string orderBy = "")
        {
            // Passes true first, as CountAll does, while GetAllActive and CountAllActive pass
            // false; keep each listing and its count on the same flag so that paging totals agree.
            return _applicationContext.SelectAll(true, numberOfItems, page, filter, sourceIds, orderBy).ToList();
        }

        public IList<Application> GetAllActive(int numberOfItems, int page, string? filter = "", string? sourceIds = "", string? orderBy = "")
        {
            return _applicationContext.SelectAll(false, numberOfItems, page, filter, sourceIds, orderBy).ToList();
        }

        public int CountAll(string filter = "", string? sourceIds = "")
        {
            return _applicationContext.CountAll(true, filter, sourceIds);
        }

        public int CountAllActive(string filter = "", string? sourceIds = "")
        {
            return _applicationContext.CountAll(false, filter, sourceIds);
        }

        public Application? GetById(int applicationId)
        {
            return _applicationContext.SelectById(applicationId);
        }

        public Application? GetByName(string name)
        {
            return _applicationContext.SelectByName(name);
        }

        public IList<Application> GetByMonitorAgentId(int sourceId)
        {
            return _applicationContext.SelectByMonitorAgentId(sourceId);
        }

        public IList<Application> GetActiveByMonitorAgentId(int sourceId)
        {
            // Same query as GetByMonitorAgentId, but with false as an explicit second argument.
            return _applicationContext.SelectByMonitorAgentId(sourceId, false);
        }

        public List<Application> GetAllByArticleId(int articleId)
        {
            return _applicationContext.SelectAllByArticleId(articleId);
        }

        public IList<Application> GetAllRelatedByMessageViewId(int messageViewId, int numberOfItems, int page, string? filter = "", string? orderBy = null, int[]? sourceIds = null)
        {
            return _applicationContext.SelectAllRelatedByMessageViewId(messageViewId, numberOfItems, page, filter, orderBy, sourceIds);
        }

        public int CountAllRelatedByMessageViewId(int messageViewId, string? filter = "", int[]? sourceIds = null)
        {
            return _applicationContext.CountAllRelatedByMessageViewId(messageViewId, filter, sourceIds);
        }

        public Application Insert(Application application, Guid correlationId)
        {
            return _applicationContext.Insert(application, GetGuid(correlationId));
        }

        public Application Update(Application application, Guid correlationId)
        {
            return _applicationContext.Update(application, GetGuid(correlationId));
        }

        public Application Save(Application application, Guid correlationId)
        {
            // A null ApplicationId inserts and any value updates. The correlation id passes
            // through GetGuid here and again inside Insert or Update.
            if (application.ApplicationId == null)
            {
                return Insert(application, GetGuid(correlationId));
            }
            else
            {
                return Update(application, GetGuid(correlationId));
            }
        }

        public void Delete(Application application, Guid correlationId)
        {
            // The whole entity goes to the context, not just its id.
            _applicationContext.Delete(application, GetGuid(correlationId));
        }

        /// <summary>
        /// An unknown id throws KeyNotFoundException; the restored entity goes through
        /// Save, so it follows the update path.
        /// </summary>
        public Application Restore(int applicationId, Guid correlationId)
        {
            var entity = GetById(applicationId);
            if (entity == null)
            {
                throw new KeyNotFoundException($"Application {applicationId} was not found.");
            }
            entity.IsDeleted = false;
            // Because the loaded entity carries its id, Save takes the update branch.
            return Save(entity, GetGuid(correlationId));
        }

        public bool IsNameAvailable(string applicationName)
        {
            // Available only when SelectByName returns null. There is no id parameter, so no
            // existing record is left out of the check.
            return _applicationContext.SelectByName(applicationName) == null;
        }

        public List<Application> GetAllByServiceIdsOrContractIds(List<int> serviceIds, List<int> contractIds, int numberOfItems = -1, int page = -1, string filter = "")
        {
            return _applicationContext.SelectByServiceIdsOrContractIds(serviceIds, contractIds, numberOfItems, page, filter);
        }

        public List<Application> GetLightByApplicationIds(List<int> applicationIds, bool includeDeleted)
        {
            // includeDeleted has no default, so every caller must choose it.
            return _applicationContext.SelectLightByApplicationIds(applicationIds, includeDeleted);
        }
    }
}
