/*
 * Tracks which Mule ESB, CloudHub and Hybrid configurations from the service settings are new,
 * updated or deleted compared with the active lists, and merges the enabled active ones into one
 * Source of applications and resources. Init or Reload runs CheckForChanges, which diffs _settings
 * against the three active lists. Callers then read the new, updated and deleted lists through the
 * getters and drop handled entries with the RemoveFrom methods. GetSource waits for each enabled
 * active configuration to finish updating, collects its applications and resource groups, removes
 * duplicate names and stores the result in one Source instance that is reused across calls.
 */
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Diagnostics;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Loggers;
using Gallerel.MonitoringAgent.Mule.Helpers;
using Gallerel.MonitoringAgent.Mule.Models;
using Gallerel.MonitoringAgent.Mule.Models.ExtendedContracts;
using Gallerel.MonitoringAgent.Mule.Models.Settings;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Gallerel.MonitoringAgent.Mule
{
    public class SourceManager : Log4NetLogger
    {
        /// <summary>
        /// Built once in the constructor with its categories. GetSource refills and returns this
        /// same object every time, so a caller's reference is the one the next call overwrites.
        /// </summary>
        private readonly Source _source;
        public ExtendedServiceSettings _settings;
        /// <summary>
        /// Configurations currently monitored. CheckForChanges compares the settings against the
        /// three active lists but does not add to them itself.
        /// </summary>
        public List<MuleObject> _activeMules;
        /// <summary>
        /// The deleted lists are replaced wholesale on each CheckForChanges and stay null until the
        /// first run, so their getters return null before Init.
        /// </summary>
        public List<MuleObject> _deletedMules;
        public List<MuleObject> _newMules;
        /// <summary>
        /// The updated lists start null and are created lazily, either by CheckForChanges when a
        /// first match appears or by the GetUpdated...AndReset getters.
        /// </summary>
        public List<MuleObject> _updatedMules;
        public List<Mule4Object> _activeCloudHubs;
        public List<Mule4Object> _deletedCloudHubs;
        public List<Mule4Object> _newCloudHubs;
        public List<Mule4Object> _updatedCloudHubs;
        public List<Mule4Object> _activeHybrids;
        public List<Mule4Object> _deletedHybrids;
        public List<Mule4Object> _newHybrids;
        public List<Mule4Object> _updatedHybrids;

        public SourceManager(ref IServiceSettings settings)
            : base(ref settings, "SourceManager")
        {
            _newMules = new List<MuleObject>();
            _activeMules = new List<MuleObject>();
            // The cast throws InvalidCastException unless the settings object is an
            // ExtendedServiceSettings, the type that supplies the Mules, MuleCloudHubs and
            // MuleHybrids lists.
            _settings = (ExtendedServiceSettings)settings;

            _newCloudHubs = new List<Mule4Object>();
            _activeCloudHubs = new List<Mule4Object>();

            _newHybrids = new List<Mule4Object>();
            _activeHybrids = new List<Mule4Object>();

            _source = new Source { Categories = CategoriesHelper.CreateCategories() };
        }

        protected void LogDebug(string msg)
        {
            // Debug messages are written only while DebugFlag.DebugMode is on.
            if (DebugFlag.DebugMode)
            {
                Log(msg, LogLevel.DEBUG);
            }
        }

        public Source GetSource()
        {
            try
            {

                var watch = new Stopwatch();
                watch.Start();

                // Clearing in place also empties the lists handed out by the previous call,
                // because they are the same list objects. If a later step throws, the returned
                // source keeps these emptied lists.
                _source.Applications.Clear();
                _source.Resources.Clear();

                var applications = new List<InternalApplication>();
                var resources = new List<InternalResource>();

                foreach (var config in _activeMules.Where(config => config.Enabled))
                {
                    LogDebug(string.Format("Worker Item Updating ( Mule ESB ) value is: {0}", config.Updating));

                    // Polls every 50 ms until the worker holding this configuration clears
                    // Updating, so a half-refreshed snapshot is not copied. There is no timeout,
                    // so GetSource blocks for as long as the flag stays set.
                    while (config.Updating)
                    {
                        Thread.Sleep(50);
                    }
                    LogDebug(string.Format("Worker Item Updating  - 2 - ( Mule ESB ) value is: {0}", config.Updating));

                    // Each collection is null-checked because a configuration may not have filled
                    // it yet. Mule ESB configurations also contribute endpoints and connectors,
                    // which the Mule4 loops below do not read.
                    if (config.Applications != null)
                    {
                        applications.AddRange(config.Applications);
                    }
                    if (config.ResourceApplications != null)
                    {
                        resources.AddRange(config.ResourceApplications);
                    }
                    if (config.EndPoints != null)
                    {
                        resources.AddRange(config.EndPoints);
                    }
                    if (config.Connectors != null)
                    {
                        resources.AddRange(config.Connectors);
                    }
                    if (config.Servers != null)
                    {
                        resources.AddRange(config.Servers);
                    }
                    if (config.Flows != null)
                    {
                        resources.AddRange(config.Flows);
                    }
                }

                foreach (var config in _activeCloudHubs.Where(config => config.Enabled))
                {
                    LogDebug(string.Format("Worker Item Updating ( cloudHub ) value is: {0}", config.Updating));

                    while (config.Updating)
                    {
                        Thread.Sleep(50);
                    }
                    LogDebug(string.Format("Worker Item Updating - 2 ( cloudHub ) value is: {0}", config.Updating));

                    if (config.Applications != null)
                    {
                        applications.AddRange(config.Applications);
                    }
                    if (config.Flows != null)
                    {
                        resources.AddRange(config.Flows);
                    }
                    if (config.ResourceApplications != null)
                    {
                        resources.AddRange(config.ResourceApplications);
                    }
                    if (config.Servers != null)
                    {
                        resources.AddRange(config.Servers);
                    }
                }

                foreach (var config in _activeHybrids.Where(config => config.Enabled))
                {
                    LogDebug(string.Format("Worker Item Updating ( Hybrid ) value is: {0}", config.Updating));

                    while (config.Updating)
                    {
                        Thread.Sleep(50);
                    }
                    LogDebug(string.Format("Worker Item Updating - 2 ( Hybrid ) value is: {0}", config.Updating));

                    if (config.Applications != null)
                    {
                        applications.AddRange(config.Applications);
                    }
                    if (config.Flows != null)
                    {
                        resources.AddRange(config.Flows);
                    }
                    if (config.ResourceApplications != null)
                    {
                        resources.AddRange(config.ResourceApplications);
                    }
                    if (config.Servers != null)
                    {
                        resources.AddRange(config.Servers);
                    }
                }

                // DistinctBy keeps the first item for each name. The loops ran Mule ESB, then
                // CloudHub, then Hybrid, so if a Mule ESB and a Hybrid configuration both report
                // an application named "orders", the Mule ESB entry is kept. Applications and
                // resources are deduplicated separately, so one name can appear in both.
                var distinctApplications = applications.DistinctBy(app => app.Name).ToList();
                var distinctResources = resources.DistinctBy(res => res.Name).ToList();

                var aps = new List<Application>();
                var res1 = new List<Resource>();

                // Cast requires every InternalApplication and InternalResource to be an
                // Application or Resource. An element that is not throws, and the catch below
                // handles it.
                aps = distinctApplications.Cast<Application>().ToList();
                res1 = distinctResources.Cast<Resource>().ToList();

                _source.Applications = aps;
                _source.Resources = res1;

                // Measured from the start of the method, so it includes the time spent waiting on
                // Updating flags.
                var elapsedMs = watch.Elapsed.TotalMilliseconds;

                if (elapsedMs > 0)
                {
                    LogDebug(string.Format("Time used to deliver source {0} ms after waiting for data update in {1} ms",
                       watch.Elapsed.TotalMilliseconds, elapsedMs));
                }
                else
                {
                    LogDebug(string.Format("Time used to deliver source {0} ms", watch.Elapsed.TotalMilliseconds));
                }
            }
            catch (Exception ex)
            {
                // The error is logged rather than rethrown, so the caller still receives _source,
                // possibly with the lists cleared above.
                LogFatal("Encountered fatal error while trying yo get Mules resources", ex);
            }

            return _source;
        }

        public void Init()
        {
            // Init and Reload run the same diff. A call made while the active lists are empty puts
            // every enabled configuration into the new lists.
            CheckForChanges();
        }

        public void Reload()
        {
            CheckForChanges();
        }

        private void CheckForChanges()
        {
            // Membership tests use these comparers instead of default equality, so two distinct
            // configuration objects count as one whenever the comparer says so.
            var muleComparer = new MuleObject.MuleObjectComparer();
            var mule4Comparer = new Mule4ObjectComparer();

            // A configuration is deleted when it is active but absent from the settings entirely.
            // One still listed but disabled is neither deleted, new nor updated. Example: active
            // {A, B} and settings {A enabled, B disabled, C enabled} give deleted {}, updated {A},
            // new {C}.
            _deletedMules = _activeMules.Where(s => !_settings.Mules.Contains(s, muleComparer)).ToList();
            _deletedCloudHubs = _activeCloudHubs.Where(s => !_settings.MuleCloudHubs.Contains(s, mule4Comparer)).ToList();
            _deletedHybrids = _activeHybrids.Where(s => !_settings.MuleHybrids.Contains(s, mule4Comparer)).ToList();

            // Same classification as AddOrUpdate, written out for MuleObject. The new and updated
            // lists are not cleared here, so entries accumulate across calls, and the Contains
            // checks keep each configuration in a list at most once.
            foreach (var config in _settings.Mules.Where(config => config.Enabled))
            {
                if (_activeMules.Contains(config, muleComparer)) // Update MuleObject
                {
                    if (_updatedMules == null)
                    {
                        _updatedMules = new List<MuleObject>();
                    }

                    if (!_updatedMules.Contains(config, muleComparer))
                    {
                        // Add Mule to updated Mules
                        _updatedMules.Add(config);
                    }
                }
                else
                {
                    // Add Mule to New Mules
                    if (_newMules == null)
                    {
                        _newMules = new List<MuleObject>();
                    }

                    if (!_newMules.Contains(config, muleComparer))
                    {
                        _newMules.Add(config);
                    }
                }
            }

            // Only enabled configurations are passed, so disabled CloudHub and Hybrid entries are
            // skipped just as the Mule ESB loop skips them.
            AddOrUpdate(_settings.MuleCloudHubs.Where(config => config.Enabled).ToList(), _activeCloudHubs, ref _updatedCloudHubs, ref _newCloudHubs, mule4Comparer);
            AddOrUpdate(_settings.MuleHybrids.Where(config => config.Enabled).ToList(), _activeHybrids, ref _updatedHybrids, ref _newHybrids, mule4Comparer);
        }

        /// <summary>
        /// The lists are ref parameters because they may be null and created here. Ref writes the
        /// new list back into the caller's field, which a plain parameter would lose.
        /// </summary>
        private void AddOrUpdate(List<Mule4Object> mules4, List<Mule4Object> activeMules, ref List<Mule4Object> updatedMules, ref List<Mule4Object> newMules, Mule4ObjectComparer mule4Comparer)
        {
            foreach (var config in mules4)
            {
                if (activeMules.Contains(config, mule4Comparer)) // Update MuleObject
                {
                    if (updatedMules == null)
                    {
                        updatedMules = new List<Mule4Object>();
                    }

                    if (!updatedMules.Contains(config, mule4Comparer))
                    {
                        // Add Mule to update Mules
                        updatedMules.Add(config);
                    }
                }
                else
                {
                    // Add Mule to New Mules
                    if (newMules == null)
                    {
                        newMules = new List<Mule4Object>();
                    }

                    if (!newMules.Contains(config, mule4Comparer))
                    {
                        newMules.Add(config);
                    }
                }
            }
        }

        /// <summary>
        /// Get all the deleted entities from Mules
        /// </summary>
        public List<MuleObject> GetDeletedMules()
        {
            return _deletedMules;
        }

        public List<MuleObject> GetNewMules()
        {
            return _newMules;
        }

        /// <summary>
        /// Returns the stored list itself. When none exists it creates and stores an empty one, so
        /// the caller never gets null and later updates go into the same list.
        /// </summary>
        public List<MuleObject> GetUpdatedMulesAndReset()
        {
            if (_updatedMules == null)
            {
                _updatedMules = new List<MuleObject>();
            }

            return _updatedMules;
        }

        public void RemoveFromNewMules(List<MuleObject> newServices)
        {
            // A copy of newServices is walked, so the caller may pass the live list or a separate
            // one.
            foreach (var service in newServices.ToList())
            {
                // List.Remove matches with the element type's Equals, not MuleObjectComparer, and
                // removes only the first match.
                _newMules.Remove(service);
            }
        }

        public void RemoveFromDeletedMules(List<MuleObject> deletedServices)
        {
            foreach (var service in deletedServices.ToList())
            {
                // CheckForChanges must have run first, because _deletedMules is null until then.
                _deletedMules.Remove(service);
            }
        }

        /// <summary>
        /// The Mule4 getters return the live field lists, so entries removed through the matching
        /// RemoveFrom method also disappear from the list the caller holds.
        /// </summary>
        public List<Mule4Object> GetNewCloudHubs()
        {
            return _newCloudHubs;
        }

        public List<Mule4Object> GetDeletedCloudHubs()
        {
            return _deletedCloudHubs;
        }

        public void RemoveFromDeletedCloudHubs(List<Mule4Object> deletedServices)
        {
            foreach (var service in deletedServices.ToList())
            {
                // Same rules as the Mule ESB version: removal goes by Equals, and
                // _deletedCloudHubs must already have been set by CheckForChanges.
                _deletedCloudHubs.Remove(service);
            }
        }

        public void RemoveFromNewCloudHubs(List<Mule4Object> newServices)
        {
            foreach (var service in newServices.ToList())
            {
                _newCloudHubs.Remove(service);
            }
        }

        public List<Mule4Object> GetUpdatedCloudHubsAndReset()
        {
            // Same lazy creation as GetUpdatedMulesAndReset, written with an early return.
            if (_updatedCloudHubs != null)
            {
                return _updatedCloudHubs;
            }

            _updatedCloudHubs = new List<Mule4Object>();
            return _updatedCloudHubs;
        }

        public List<Mule4Object> GetNewHybrids()
        {
            return _newHybrids;
        }

        public List<Mule4Object> GetDeletedHybrids()
        {
            return _deletedHybrids;
        }

        public void RemoveFromDeletedHybrids(List<Mule4Object> deletedServices)
        {
            foreach (var service in deletedServices.ToList())
            {
                // Requires CheckForChanges to have set _deletedHybrids, and removes by Equals
                // rather than the comparer.
                _deletedHybrids.Remove(service);
            }
        }

        public void RemoveFromNewHybrids(List<Mule4Object> newServices)
        {
            foreach (var service in newServices.ToList())
            {
                _newHybrids.Remove(service);
            }
        }

        public List<Mule4Object> GetUpdatedHybridsAndReset()
        {
            // Creates and stores an empty list on first use so callers never receive null.
            if (_updatedHybrids == null)
            {
                _updatedHybrids = new List<Mule4Object>();
            }

            return _updatedHybrids;
        }
    }
}
