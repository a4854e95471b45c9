/*
 * Builds a monitoring snapshot of the configured Dynamics CRM instances and tracks which instances
 * were added, removed or kept between configuration reloads. Init or Reload runs CheckForChanges,
 * which compares the settings list against ActiveDynamicsCRMObjects and fills the new, deleted and
 * updated lists; callers then drain these through the getters and removal methods. GetSource
 * blocks while every active instance is processed in parallel on worker threads under the caller's
 * Windows identity. Each worker waits until its instance reports IsUpdated, then turns it into
 * resources. The shared Source object is reused, and only its resources and applications are
 * replaced on each call.
 */
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Loggers;
using Gallerel.MonitoringAgent.DynamicsCRM.Helpers;
using Gallerel.MonitoringAgent.DynamicsCRM.Models;
using More = Gallerel.MonitoringAgent.DynamicsCRM.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using Gallerel.Libraries.Models.Generic;

namespace Gallerel.MonitoringAgent.DynamicsCRM
{
    public class SourceManager : Log4NetLogger
    {
        /// <summary>
        /// Gets the Dynamics CRM objects that are configered.
        /// </summary>
        /// <value>
        /// The active dynamics crm objects.
        /// </value>
        internal List<More.DynamicsCRMObject> ActiveDynamicsCRMObjects { get; set; }
        /// <summary>
        /// Configured instances that are no longer in the settings; this list is rebuilt wholesale
        /// on each CheckForChanges.
        /// </summary>
        private List<More.DynamicsCRMObject> _deletedDynamicsCRMObjects;
        /// <summary>
        /// Configured instances not yet active; entries stay until RemoveFromNewServices takes them
        /// out, so repeated checks do not add them twice.
        /// </summary>
        private List<More.DynamicsCRMObject> _newDynamicsCRMObjects;
        /// <summary>
        /// Instances present both in settings and in the active list; this list is handed off and
        /// replaced by GetUpdatedServicesAndReset.
        /// </summary>
        private List<More.DynamicsCRMObject> _updatedDynamicsCRMObjects;
        /// <summary>
        /// Created once in the constructor; GetSource overwrites its Resources and Applications and
        /// returns this same instance every time.
        /// </summary>
        private readonly Source _source;
        private ExtendedServiceSettings _settings;
       
        /// <summary>
        /// Initializes a new instance of the <see cref="SourceManager"/> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public SourceManager(ref IServiceSettings settings) : base(ref settings, "SourceManager")
        {
            // The cast throws InvalidCastException if the settings object is not an
            // ExtendedServiceSettings.
            this._settings = (ExtendedServiceSettings)settings;

            this._source = new Source
            {
                Extensions = SourceExtensions.ProposedMessages,
                Categories = CategoriesHelper.CreateCategories()
            };

            // All four lists start empty, so a first CheckForChanges reports every configured
            // instance as new and none as deleted or updated.
            this.ActiveDynamicsCRMObjects = new List<DynamicsCRMObject>();
            this._deletedDynamicsCRMObjects = new List<DynamicsCRMObject>();
            this._newDynamicsCRMObjects = new List<DynamicsCRMObject>();
            this._updatedDynamicsCRMObjects = new List<DynamicsCRMObject>();
        }

        /// <summary>
        /// Gets the source.
        /// </summary>
        /// <returns></returns>
        internal Source GetSource()
        {
            var sw = new Stopwatch();
            sw.Start();

            List<Application> applications = new List<Application>();
            // One application per active instance, in the same order as the active list.
            foreach (var activeDynamicsCRMObject in ActiveDynamicsCRMObjects)
            {
                applications.Add(activeDynamicsCRMObject.Application);
            }

            // Blocks the calling thread until every instance has been processed, which can take up
            // to the 110 second wait per instance.
            var resources = this.CollectResourcesAsync().GetAwaiter().GetResult();
            this._source.Resources = resources;
            this._source.Applications = applications;

            var elapsed = sw.Elapsed.TotalMilliseconds;

            // Elapsed is read once before logging, so the first branch runs whenever any time was
            // measured at all.
            if (elapsed > 0)
            {
                LogDebug($"Time used to deliver source {sw.Elapsed.TotalMilliseconds} ms after waiting for data update in {elapsed} ms");
            }
            else
            {
                LogDebug($"Time used to deliver source {sw.Elapsed.TotalMilliseconds} ms");
            }

            return this._source;
        }

        /// <summary>
        /// Collects the resources.
        /// </summary>
        /// <returns></returns>
        private async Task<List<Resource>> CollectResourcesAsync()
        {
            var resources = new List<Resource>();

            var localLocationTask = this.GetCollectFromDynamicCrms();
            await localLocationTask;
            // The task has already completed after the await, so Result returns without blocking.
            resources.AddRange(localLocationTask.Result);

            return resources;
        }

        /// <summary>
        /// Gets the collect from dynamic crms.
        /// </summary>
        /// <returns></returns>
        private async Task<List<Resource>> GetCollectFromDynamicCrms()
        {
            if (this.ActiveDynamicsCRMObjects != null && this.ActiveDynamicsCRMObjects.Count > 0)
            {
                // Starts one task per instance at once; Task.WhenAll keeps the input order, so the
                // flattened list follows the active list order.
                var resourcesTask = this.ActiveDynamicsCRMObjects.Select(crm => this.GetCollectFromDynamicCrm(crm));
                var result = await Task.WhenAll(resourcesTask);
                return result.ToList().SelectMany(r => r).ToList();
            }

            // With no active instances, an empty resource list is returned rather than null.
            return new List<Resource>();
        }

        /// <summary>
        /// Gets the collect from dynamic crms.
        /// </summary>
        /// <data name="crm">The CRM.</data>
        /// <returns></returns>
        private async Task<List<Resource>> GetCollectFromDynamicCrm(DynamicsCRMObject crm)
        {
            // Captures the calling thread's Windows identity so the pool thread can impersonate it
            // while processing; the identity is disposed only after the task finishes.
            using (var impersonatedUser = WindowsIdentity.GetCurrent())
            {
                var task = Task<List<Resource>>.Factory.StartNew(() =>
                {
                    using (impersonatedUser.Impersonate())
                    {
                        return this.ProcessCrm(crm);
                    }
                });
                return await task;
            }
        }
        /// <summary>
        /// Waits for full update.
        /// </summary>
        internal static void WaitForFullUpdate(DynamicsCRMObject crm)
        {
            var sw = new Stopwatch();
            sw.Start();

            // Polls every 50 ms; once more than 110 seconds pass without IsUpdated turning true,
            // it throws, and ProcessCrm catches that as an error status.
            while (crm.IsUpdated == false)
            {
                Thread.Sleep(50);
                if (sw.Elapsed.TotalSeconds > 110)
                    throw new Exception("Timeout while waiting for update for the thread for the Dynamics CRM instance");
            }
        }

        /// <summary>
        /// Processes the CRM.
        /// </summary>
        /// <data name="crm">The CRM.</data>
        /// <returns></returns>
        private List<Resource> ProcessCrm(DynamicsCRMObject crm)
        {
            var resources = new List<Resource>();

            var status = ResourceStatusCode.Ok;
            string logText = "";

            try
            {
                // Any exception here, including the timeout, leaves status as Error, so only the
                // instance resource is produced.
                WaitForFullUpdate(crm);

                if (crm.Error != null)
                {
                    status = ResourceStatusCode.Error;
                    // A stored error takes precedence over a missing version when choosing the log
                    // text.
                    logText = "Could not get information for the Dynamics CRM instance, Error: " + crm.Error;
                }
                else if (string.IsNullOrWhiteSpace(crm.Version))
                {
                    status = ResourceStatusCode.Error;
                    logText = "Could not get information for the Dynamics CRM instance";
                }
            }
            catch
            {
                status = ResourceStatusCode.Error;
                logText = "Could not get information for the Dynamics CRM instance";
            }

            // The instance resource is always added; with a null version its description reads
            // just "Version: ".
            resources.Add(new Resource
            {
                ApplicationId = crm.ApplicationId,
                CategoryId = DynamicsCRMCategories.DynamicsCRMInstance,
                Name = crm.Name,
                Description = "Version: " + crm.Version,
                StatusCode = status,
                LogText = logText
            });

            // License, audit and workflow resources are added only for a healthy instance; for
            // example an instance with an Error yields one resource, while an Ok one yields at
            // least three.
            if (status == ResourceStatusCode.Ok)
            {
                resources.Add(LicenseInformationHelper.ConvertToResource(ref this._settings, crm));
                resources.Add(AuditHelper.ConvertToResource(ref this._settings, crm));
                resources.AddRange(WorkflowHelper.ConvertToResource(ref this._settings, crm));
            }

            return resources;
        }

        /// <summary>
        /// Next ID to hand out to a newly seen instance; for example two new instances get IDs 1
        /// and 2, leaving this at 3. IDs are never reused within one SourceManager.
        /// </summary>
        private int _lastCreatedApplicationId = 1;

        /// <summary>
        /// Init the Dynamics CRM instances from the configuration settings.
        /// </summary>
        internal void Init()
        {
            this.CheckForChanges();
        }

        /// <summary>
        /// Reload new, deleted and updated Dynamics CRM instanceservices.
        /// </summary>
        internal void Reload()
        {
            this.CheckForChanges();
        }

        /// <summary>
        /// Check for changes in the Dynamics CRM instance configuration settings.
        /// The hosts are list of Dynamics CRM instances to monitor.
        /// </summary>
        private void CheckForChanges()
        {
            // Matching uses this comparer rather than reference equality, so a fresh settings
            // object still counts as the same instance as an active one.
            DynamicsCRMObjectComparer webServiceComparer = new DynamicsCRMObjectComparer();
            
            //Hantera Delete
            _deletedDynamicsCRMObjects = ActiveDynamicsCRMObjects
                                       .Where(s => !_settings.DynamicCRMOnlines.Contains(s, webServiceComparer))
                                       .ToList();

            // This loop only fills the new and updated lists; the active list itself is left
            // unchanged here.
            foreach (var dynamicCRM in _settings.DynamicCRMOnlines)
            {
                if (ActiveDynamicsCRMObjects.Contains(dynamicCRM, webServiceComparer))
                {
                    if (_updatedDynamicsCRMObjects == null) _updatedDynamicsCRMObjects = new List<DynamicsCRMObject>();
                    // Skips an instance already queued as updated, so repeated reloads before a
                    // reset do not duplicate it.
                    if (_updatedDynamicsCRMObjects.Contains(dynamicCRM, webServiceComparer) == false)
                    {
                        _updatedDynamicsCRMObjects.Add(dynamicCRM);
                    }
                }
                else
                {
                    if (_newDynamicsCRMObjects == null) _newDynamicsCRMObjects = new List<DynamicsCRMObject>();
                    // An instance already waiting in the new list keeps its first ID and is not
                    // numbered again.
                    if (_newDynamicsCRMObjects.Contains(dynamicCRM, webServiceComparer) == false)
                    {
                        dynamicCRM.ApplicationId = _lastCreatedApplicationId++;
                        this._newDynamicsCRMObjects.Add(dynamicCRM);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the deleted services.
        /// </summary>
        /// <returns></returns>
        internal List<DynamicsCRMObject> GetDeletedServices()
        {
            // Returns the live field list, not a copy, so changes made by the caller affect this
            // manager's state.
            var services = this._deletedDynamicsCRMObjects;
            return services;
        }

        /// <summary>
        /// Gets the new services.
        /// </summary>
        /// <returns></returns>
        internal List<DynamicsCRMObject> GetNewServices()
        {
            var services = this._newDynamicsCRMObjects;
            return services;
        }

        /// <summary>
        /// Gets the updated services.
        /// </summary>
        /// <returns></returns>
        internal List<DynamicsCRMObject> GetUpdatedServicesAndReset()
        {
            var services = this._updatedDynamicsCRMObjects;
            // A fresh list replaces the old one, so the caller owns the returned list and the next
            // check starts with no updates.
            this._updatedDynamicsCRMObjects = new List<DynamicsCRMObject>();
            return services;
        }

        /// <summary>
        /// Removes from new services.
        /// </summary>
        /// <data name="newServices">The new services.</data>
        internal void RemoveFromNewServices(List<DynamicsCRMObject> newServices)
        {
            // Removes the first element of the passed list from the new list until the passed list
            // is empty; when given the list from GetNewServices, each removal shrinks that same
            // list, so the loop empties it.
            while (newServices.Count > 0)
            {
                this._newDynamicsCRMObjects.Remove(newServices[0]);
            }
        }

        /// <summary>
        /// Removes from deleted services.
        /// </summary>
        /// <data name="deletedServices">The deleted services.</data>
        internal void RemoveFromDeletedServices(List<DynamicsCRMObject> deletedServices)
        {
            // Works like RemoveFromNewServices; passing the list from GetDeletedServices empties
            // the deleted list.
            while (deletedServices.Count > 0)
            {
                this._deletedDynamicsCRMObjects.Remove(deletedServices[0]);
            }
        }
    }
}
