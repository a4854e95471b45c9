/*
 * Keeps a keyed set of per-instance settings in step with reloaded lists and, when a peasant
 * factory is given, a matching set of running worker items. Init (once) and Reload both pass
 * through CheckForChanges, which, under one lock, sorts incoming settings into new, updated and
 * gone by the injected comparer. Stored keys come from a counter that starts at 1. Subclasses
 * either read results from the worker items or call GetUsingMultiThreads, which runs a callback
 * for every enabled setting on its own task and blocks until all finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.MonitoringAgent.Database.Models;
using Gallerel.MonitoringAgent.Database.Models.Settings.Interfaces;
using Gallerel.MonitoringAgent.Database.WorkerItems;

namespace Gallerel.MonitoringAgent.Database.Managers
{
    public abstract class PartialManagerBase<TS, T> : IPartialManager where TS : IServiceSettings where T : IPeasantSettings
    {
        /// <summary>
        /// Builds the worker item for one stored key and its settings; only used when Init received
        /// it.
        /// </summary>
        public delegate PeasantWorkItem CreatePeasant(KeyValuePair<long, T> tSetting);

        /// <summary>
        /// Produces the result for one settings entry; runs on a thread-pool task under the
        /// caller's impersonated identity.
        /// </summary>
        public delegate ResourcesApplications ProcessResult(T tSettings);

        private readonly Dictionary<long, PeasantWorkItem> _workerItems;
        private readonly Dictionary<long, T> _currentTSettings;
        private readonly object _lockObj = new();

        protected static readonly log4net.ILog _log = log4net.LogManager.GetLogger("Partial Manager");
        protected readonly TS _settings;
        protected readonly ISourceManager _sourceManager;
        private readonly IEqualityComparer<T> _comparer;

        /// <summary>
        /// Source of keys for _currentTSettings; incremented before use, so the first key is 1 and
        /// key 0 never appears.
        /// </summary>
        private long _index;
        private bool _initialized;
        protected CreatePeasant _createPeasant;
        public bool UseWorkerItems { get; private set; }

        public PartialManagerBase(TS settings, ISourceManager sourceManager, IEqualityComparer<T> comparer)
        {
            _workerItems = [];
            _currentTSettings = [];

            _settings = settings;
            _sourceManager = sourceManager;
            _comparer = comparer;
        }

        public abstract List<ResourcesApplications> GetPartialSource();

        public List<T1> GetWorkItems<T1>()
        {
            return _workerItems.Values.Cast<T1>().ToList();
        }

        public virtual List<ResourcesApplications> GetUsingMultiThreads(ProcessResult ProcessAsync)
        {
            List<T> enabledSettings;

            // Copies the enabled settings under the lock, so the later parallel work never
            // enumerates the dictionary while CheckForChanges is changing it.
            lock (_lockObj)
            {
                enabledSettings = GetAllEnabled();
            }

            return enabledSettings.Count > 0
                ? GetAsync(ProcessAsync, enabledSettings).GetAwaiter().GetResult()
                : [];
        }

        private async Task<List<ResourcesApplications>> GetAsync(ProcessResult ProcessAsync, List<T> enabledSettings)
        {
            var result = new List<ResourcesApplications>();

            var processingTask = GetResourcesApplicationsResultAsync(ProcessAsync, enabledSettings);
            await processingTask;
            // The task has already been awaited, so Result does not block here.
            result.AddRange(processingTask.Result);

            return result;
        }

        private async Task<List<ResourcesApplications>> GetResourcesApplicationsResultAsync(ProcessResult ProcessAsync, List<T> enabledSettings)
        {
            return (await Task.WhenAll(enabledSettings.Select(a => CreateProcessingTask(ProcessAsync, a)))).Select(r => r).ToList();
        }

        private async Task<ResourcesApplications> CreateProcessingTask(ProcessResult ProcessAsync, T tSettings)
        {
            using WindowsIdentity impersonatedUser = WindowsIdentity.GetCurrent();

            return await Task.Factory.StartNew(() =>
            {
                using (impersonatedUser.Impersonate())
                {
                    return ProcessAsync(tSettings);
                }
            });
        }

        private List<T> GetAllEnabled()
        {
            return _currentTSettings.Values.Where(v => v.Enabled).ToList();
        }

        public void Init(List<T> tSettings, CreatePeasant createPeasant = null)
        {
            if (_initialized)
            {
                throw new InvalidOperationException("Init method can only be called once");
            }
            _initialized = true;
            _createPeasant = createPeasant;
            // Worker items are kept only when a factory was supplied; otherwise only the settings
            // dictionary is maintained.
            UseWorkerItems = createPeasant != null;

            CheckForChanges(tSettings.WhereEnabled());
        }

        public void Reload(List<T> tSettings)
        {
            CheckForChanges(tSettings.WhereEnabled());
        }

        private void CheckForChanges(IEnumerable<T> tSettings)
        {
            lock (_lockObj)
            {
                IDictionary<long, T> createTSettings = new Dictionary<long, T>();
                IDictionary<long, T> updatedTSettings = new Dictionary<long, T>();

                // Computed before the loop changes _currentTSettings, so it holds stored entries
                // with no match in the new list; their keys are removed last.
                var removedItems = _currentTSettings.Where(s => !tSettings.Contains(s.Value, _comparer)).ToList();

                foreach (T service in tSettings)
                {
                    var keyValuePair = _currentTSettings.SingleOrDefault(a => _comparer.Equals(service, a.Value));

                    // A default pair (key 0) means no stored match, because real keys start at 1.
                    if (keyValuePair.Equals(default(KeyValuePair<long, T>)))
                    {
                        var index = Interlocked.Increment(ref _index);

                        createTSettings.Add(index, service);
                        _currentTSettings.Add(index, service);
                    }
                    else
                    {
                        // A setting that matches a stored entry listed twice in the input reaches
                        // this Add twice with the same key, which throws ArgumentException.
                        updatedTSettings.Add(keyValuePair.Key, service);
                        _currentTSettings[keyValuePair.Key] = service;
                    }
                }

                // Example: stored {1:A, 2:B}, input [B', C] with B' equal to B. Key 1 is removed,
                // 2 becomes B', and C gets key 3; worker 1 is stopped, worker 3 is created and
                // started, and worker 2 is updated.
                if (UseWorkerItems)
                {
                    RefreshWorkerItems(createTSettings, updatedTSettings);
                }

                foreach (KeyValuePair<long, T> removeService in removedItems)
                {
                    _currentTSettings.Remove(removeService.Key);
                }
            }
        }

        private void RefreshWorkerItems(IDictionary<long, T> createTSettings, IDictionary<long, T> updatedTSettings)
        {
            // Any worker whose key is neither new nor updated belongs to a removed setting, so it
            // is stopped and dropped.
            foreach (var keyValuePair in _workerItems.Where(f => !createTSettings.Any(s => s.Key == f.Key) && !updatedTSettings.Any(s => s.Key == f.Key)).ToList())
            {
                keyValuePair.Value.Stop();
                _workerItems.Remove(keyValuePair.Key);
            }

            foreach (var service in createTSettings)
            {
                if (_workerItems.ContainsKey(service.Key) == false)
                {
                    var workItem = _createPeasant(service);
                    _workerItems.Add(service.Key, workItem);
                    workItem.Start(true);
                }
            }

            foreach (var service in updatedTSettings)
            {
                // The indexer assumes every updated key already has a worker; a new setting
                // repeated in one input gets its worker created above and then updated here.
                _workerItems[service.Key].Update(new KeyValuePair<long, object>(service.Key, service.Value));
            }
        }
    }
}
