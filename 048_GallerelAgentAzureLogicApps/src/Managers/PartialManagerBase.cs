/*
 * Keeps a keyed set of settings objects in step with successive lists and runs a delegate over
 * every enabled entry in parallel. Init, and later Reload, go through CheckForChanges, which
 * matches incoming settings against stored ones with the supplied comparer, gives unmatched ones
 * new long keys and drops entries that are disabled or gone. When Init receives a CreatePeasant
 * delegate, each change also starts, updates or stops a PeasantWorkItem under the same key.
 * GetUsingMultiThreads snapshots the enabled entries under the same lock and blocks until
 * ProcessResult has run for each one on the thread pool under the caller's Windows identity.
 */
using Gallerel.Libraries.Service.Contracts;
using log4net;
using Gallerel.Agent.AzureLogicApps.Models;
using ResourcesApplications = Gallerel.MonitoringAgent.Database.Models.ResourcesApplications;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Interfaces;
using Gallerel.Agent.AzureLogicApps.WorkerItems;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.Agent.AzureLogicApps.Managers
{
    public abstract class PartialManagerBase<TS, T> : IPartialManager
        where TS : IServiceSettings
        where T : IPeasantSettings
    {
        public delegate PeasantWorkItem CreatePeasant(KeyValuePair<long, T> tSetting);

        public delegate ResourcesApplications ProcessResult(T tSettings);

        protected static readonly ILog _log = LogManager.GetLogger("Partial Manager");
        private readonly IEqualityComparer<T> _comparer;

        /// <summary>
        /// Keys come from _index and are the same keys used in _workerItems, which links each
        /// setting to its worker.
        /// </summary>
        private readonly Dictionary<long, T> _currentTSettings;
        private readonly object _lockObj = new object();
        protected readonly ISourceManager _sourceManager;
        protected readonly TS _settings;
        private readonly Dictionary<long, PeasantWorkItem> _workerItems;
        /// <summary>
        /// Only ever incremented, so the first key is 1 and a removed key is never handed out
        /// again.
        /// </summary>
        private long _index;
        protected CreatePeasant _createPeasant;

        public PartialManagerBase(ref TS settings, ISourceManager sourceManager, IEqualityComparer<T> comparer)
        {
            _workerItems = new Dictionary<long, PeasantWorkItem>();

            _currentTSettings = new Dictionary<long, T>();

            _settings = settings;
            _sourceManager = sourceManager;
            _comparer = comparer;
        }

        /// <summary>
        /// Set only in Init, when a CreatePeasant delegate is supplied.
        /// </summary>
        public bool UseWorkerItems { get; private set; }

        public abstract List<ResourcesApplications> GetPartialSource();

        public virtual List<ResourcesApplications> GetUsingMultiThreads(ProcessResult ProcessAsync)
        {

            System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
            stopWatch.Start();
            List<T> enabledSettings;

            // The lock keeps the snapshot from being taken while CheckForChanges is changing the
            // dictionary.
            lock (_lockObj)
            {
                var time = stopWatch.Elapsed;
                enabledSettings = GetAllEnabled();
            }

            if (enabledSettings.Count > 0)
            {
                // Blocks the calling thread until every task finishes; an exception thrown by any
                // ProcessResult call surfaces here.
                return GetAsync(ProcessAsync, enabledSettings).GetAwaiter().GetResult();
            }

            return new List<ResourcesApplications>();
        }

       

        private async Task<List<ResourcesApplications>> GetAsync(ProcessResult ProcessAsync,
            List<T> enabledSettings)
        {
            var result = new List<ResourcesApplications>();

            // Create tasks
            var applicationsResult = await GetResourcesApplicationsResultAsync(ProcessAsync, enabledSettings);

            result.AddRange(applicationsResult);

            return result;
        }

        private async Task<List<ResourcesApplications>> GetResourcesApplicationsResultAsync(
            ProcessResult ProcessAsync, List<T> enabledSettings)
        {
            // One task per enabled entry; WhenAll returns results in the same order as
            // enabledSettings.
            return (await Task.WhenAll(enabledSettings.Select(tSettings => CreateProcessingTask(ProcessAsync, tSettings))))
                .Select(r => r).ToList();
        }

        private async Task<ResourcesApplications> CreateProcessingTask(ProcessResult ProcessAsync, T tSettings)
        {
            // Captures the calling thread's identity so the pool thread can impersonate it; it is
            // disposed only after the awaited work completes.
            using (var impersonatedUser = WindowsIdentity.GetCurrent())
            {
                var task = await Task<ResourcesApplications>.Factory.StartNew(() =>
                {
                    using (impersonatedUser.Impersonate())
                    {
                        return ProcessAsync(tSettings);
                    }
                });

                return task;
            }
        }

        private List<T> GetAllEnabled()
        {
            return _currentTSettings.Values.Where(v => v.Enabled).ToList();
        }

        public void Init(List<T> tSettings, CreatePeasant createPeasant = null)
        {
            this._createPeasant = createPeasant;
            if (createPeasant != null)
            {
                UseWorkerItems = true;
            }
            CheckForChanges(tSettings);
        }

        public void Reload(List<T> tSettings)
        {
            CheckForChanges(tSettings);
        }

        private void CheckForChanges(List<T> tSettings)
        {
            lock (_lockObj)
            {
                IDictionary<long, T> createTSettings = new Dictionary<long, T>();
                IDictionary<long, T> updatedTSettings = new Dictionary<long, T>();
                // Built from the stored state before the loop. Example: stored {1:A, 2:B} and
                // incoming [A enabled, B disabled, C enabled] give {2:B} here, then A is updated
                // under key 1 and C is added under key 3.
                var disableOrDeleteTSettings = _currentTSettings
                    .Where(s => !tSettings.Where(t => t.Enabled).Contains(s.Value, _comparer) || !s.Value.Enabled).ToList();

                foreach (var service in tSettings.Where(s => s.Enabled))
                {
                    // SingleOrDefault throws if two stored entries compare equal to the same
                    // incoming setting.
                    var lastSettings = _currentTSettings.SingleOrDefault(a => _comparer.Equals(service, a.Value));

                    // A miss returns the default pair with key 0. Real keys start at 1, so
                    // equality with the default pair means "not stored yet".
                    if (lastSettings.Equals(new KeyValuePair<long, T>()))
                    {
                        var newIndex = Interlocked.Increment(ref _index);
                        createTSettings.Add(newIndex, service);
                        _currentTSettings.Add(newIndex, service);
                    }
                    else
                    {
                        updatedTSettings.Add(lastSettings.Key, service);
                        _currentTSettings[lastSettings.Key] = service;
                    }
                }

                // Workers are refreshed before removals, but RefreshWorkerItems stops every worker
                // whose key is neither created nor updated, which covers the entries removed
                // below.
                if (UseWorkerItems)
                {
                    RefreshWorkerItems(createTSettings, updatedTSettings);
                }

                // Removal waits until after the loop; the list was materialized with ToList, so
                // removing from the dictionary does not disturb it.
                foreach (var pair in disableOrDeleteTSettings)
                {
                    _currentTSettings.Remove(pair.Key);
                }
            }
        }

        private void RefreshWorkerItems(IDictionary<long, T> createTSettings,
            IDictionary<long, T> updatedTSettings)
        {
            foreach (var existingWorker in _workerItems
                .Where(f => !createTSettings.Any(s => s.Key == f.Key) &&
                            !updatedTSettings.Any(s => s.Key == f.Key)).ToList())
            {
                existingWorker.Value.Stop();
                _workerItems.Remove(existingWorker.Key);
            }

            foreach (var pair in createTSettings)
            {
                // The key check skips creating a second worker if one is already registered under
                // a new key.
                if (!_workerItems.ContainsKey(pair.Key))
                {
                    var peasant = _createPeasant(pair);
                    _workerItems.Add(pair.Key, peasant);
                    peasant.Start(true);
                }
            }

            foreach (var pair in updatedTSettings)
            {
                // The indexer throws KeyNotFoundException if an updated key has no registered
                // worker. The setting is passed as an object paired with its key.
                _workerItems[pair.Key].Update(new KeyValuePair<long, object>(pair.Key, pair.Value));
            }
        }
    }
}
