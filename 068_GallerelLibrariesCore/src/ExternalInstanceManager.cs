/*
 * Exposes the external instance records of the configuration database through an ExternalInstances
 * context created from the connection string and user. Reads take a boolean that selects whether
 * deleted instances are included, and the paged variants materialise their result into a list.
 * Writes pass a correlation id through. Deletion is reversible: Restore reloads the record, clears
 * IsDeleted and updates it.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.DAL.Config;
using System.Linq;
using System;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// External Instance Manager
    /// </summary>
    public class ExternalInstanceManager
    {
        /// <summary>
        /// The only data context; every method delegates to it, so this class keeps no other state.
        /// </summary>
        private readonly ExternalInstances externalInstanceContext;


        /// <summary>
        /// ExternalInstance Manager
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="domainUser"></param>
        public ExternalInstanceManager(string connectionString, string domainUser)
        {
            externalInstanceContext = new ExternalInstances(connectionString, domainUser);
        }

        /// <summary>
        /// Return all External Instances, both active and deleted
        /// </summary>
        /// <returns></returns>
        public IList<ExternalInstance> GetAll()
        {
            // The flag true selects the variant that includes deleted instances; the GetAllActive
            // methods pass false.
            return externalInstanceContext.SelectAll(true);
        }

        /// <summary>
        /// Return all active(not deleted) External Instances
        /// </summary>
        /// <returns></returns>
        public IList<ExternalInstance> GetAllActive()
        {
            return externalInstanceContext.SelectAll(false);
        }

        /// <summary>
        /// Return all External Instances, both active and deleted
        /// </summary>
        /// <param name="numberOfItems"></param>
        /// <param name="page"></param>
        /// <param name="filter"></param>
        /// <param name="orderBy"></param>
        /// <returns></returns>
        public IList<ExternalInstance> GetAll(int numberOfItems, int page, string filter = "", string orderBy = "")
        {
            // ToList copies the paged result into a list; filter and orderBy default to empty
            // strings, not null.
            return externalInstanceContext.SelectAll(true, numberOfItems, page, filter, orderBy).ToList();
        }

        /// <summary>
        /// Return all active (not deleted) External Instances
        /// </summary>
        /// <param name="numberOfItems"></param>
        /// <param name="page"></param>
        /// <param name="filter"></param>
        /// <param name="orderBy"></param>
        /// <returns></returns>
        public IList<ExternalInstance> GetAllActive(int numberOfItems, int page, string filter = "", string orderBy = "")
        {
            return externalInstanceContext.SelectAll(false, numberOfItems, page, filter, orderBy).ToList();
        }

        /// <summary>
        /// Count all External Instances
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public int CountAll(string filter = "")
        {
            // Counts use the same flag and filter as the paged reads, so CountAll pairs with
            // GetAll and CountAllActive with GetAllActive when working out page totals.
            return externalInstanceContext.CountAll(true, filter);
        }

        /// <summary>
        /// Count all active External Instances
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public int CountAllActive(string filter = "")
        {
            return externalInstanceContext.CountAll(false, filter);
        }

        /// <summary>
        /// Get a <see cref="ExternalInstance"/> by Id
        /// </summary>
        /// <param name="externalInstanceId"></param>
        /// <returns></returns>
        [Obsolete("Use GetById")]
        public ExternalInstance GetByKey(int externalInstanceId)
        {
            // Forwards to GetById, so existing callers behave the same; without the error flag the
            // attribute only produces a compiler warning.
            return GetById(externalInstanceId);
        }

        /// <summary>
        /// Get a <see cref="ExternalInstance"/>s by Id
        /// </summary>
        /// <param name="externalInstanceId"></param>
        /// <returns></returns>
        public ExternalInstance GetById(int externalInstanceId)
        {
            return externalInstanceContext.SelectById(externalInstanceId);
        }

        /// <summary>
        /// Get a <see cref="ExternalInstance"/> by Name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public ExternalInstance GetByName(string name)
        {
            return externalInstanceContext.SelectByName(name);
        }

        /// <summary>
        /// Add a <see cref="ExternalInstance"/>
        /// </summary>
        /// <param name="externalInstance"></param>
        /// <param name="correlationId"></param>
        public ExternalInstance Insert(ExternalInstance externalInstance, System.Guid correlationId)
        {
            return externalInstanceContext.Insert(externalInstance, correlationId);
        }

        /// <summary>
        /// Delete a <see cref="ExternalInstance"/>
        /// </summary>
        /// <param name="externalInstance"></param>
        /// <param name="correlationId"></param>
        public void Delete(ExternalInstance externalInstance, System.Guid correlationId)
        {
            externalInstanceContext.Delete(externalInstance, correlationId);
        }

        /// <summary>
        /// Restore an existing deleted <see cref="ExternalInstance"/>
        /// </summary>
        /// <param name="externalInstanceId"></param>
        /// <param name="correlationId"></param>
        public ExternalInstance Restore(int externalInstanceId, System.Guid correlationId)
        {
            // Restore works from a fresh read rather than a passed object, so only IsDeleted
            // changes and no unsaved edits held by a caller are written.
            var existingExternalInstance = GetById(externalInstanceId);
            existingExternalInstance.IsDeleted = false;

            // Uses Update because the record already exists under this id; the updated instance is
            // returned.
            return externalInstanceContext.Update(existingExternalInstance, correlationId);
        }

        /// <summary>
        /// Save 
        /// </summary>
        /// <param name="externalInstance"></param>
        /// <param name="correlationId"></param>
        /// <returns></returns>
        public virtual ExternalInstance Save(ExternalInstance externalInstance, System.Guid correlationId)
        {
            // A null ExternalInstanceId marks a new record: for example, an instance built without
            // an id is inserted, while one loaded by GetById is updated.
            if (externalInstance.ExternalInstanceId != null)
                return externalInstanceContext.Update(externalInstance, correlationId);

            return externalInstanceContext.Insert(externalInstance, correlationId);
        }
        /// <summary>
        /// This is only possible for new External Instances.
        /// </summary>
        /// <param name="externalInstanceName"></param>
        /// <returns></returns>
        public bool IsNameAvailable(string externalInstanceName)
        {
            // True only when no instance is found under that name; the check does not exclude the
            // instance being edited, which is why it suits new instances only.
            if (externalInstanceContext.SelectByName(externalInstanceName) == null)
                return true;

            return false;
        }

    }
}
