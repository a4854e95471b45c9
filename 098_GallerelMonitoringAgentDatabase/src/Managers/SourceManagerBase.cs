/*
 * Gathers the resources and applications of every partial manager into one Source object and hands
 * out application ids. StartGetSource resets the id counter, and EndGetSource then calls each
 * partial manager, which draws ids through GetNextApplicationId, so the two must run in that
 * order. The same Source instance is filled and returned on every call, so earlier results are
 * overwritten. Categories are limited to those that some collected resource uses.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.MonitoringAgent.Database.Models;

namespace Gallerel.MonitoringAgent.Database.Managers
{
    public class SourceManagerBase<TS> : ISourceManager where TS : IServiceSettings
    {
        protected static readonly log4net.ILog _log = log4net.LogManager.GetLogger("Source Manager");
        protected readonly Source _source;
        protected readonly TS _settings;

        protected readonly List<IPartialManager> _partialManagers;
        /// <summary>
        /// Reset to 0 at each collection, so the first id handed out in a pass is 1.
        /// </summary>
        protected int _applicationId;
        private readonly List<Category> _categories;

        public SourceManagerBase(ref TS settings, Source defaultSource, List<IPartialManager> partialManagers)
        {
            _settings = settings;
            // Only Extensions are copied; Resources, Applications and Categories are set on each
            // EndGetSource.
            _source = new Source
            {
                Extensions = defaultSource.Extensions
            };
            _categories = defaultSource.Categories;
            _partialManagers = partialManagers;
        }

        public virtual Libraries.Contracts.DataContracts.Source GetSource()
        {
            var sw = StartGetSource();

            return EndGetSource(sw);
        }

        protected Stopwatch StartGetSource()
        {
            _applicationId = 0;

            Stopwatch sw = Stopwatch.StartNew();
            return sw;
        }

        protected Libraries.Contracts.DataContracts.Source EndGetSource(Stopwatch sw)
        {
            // ToList runs every partial manager now, one after another in list order, before any
            // result is flattened.
            List<List<ResourcesApplications>> partialManagerSources = _partialManagers.Select(pm => pm.GetPartialSource()).ToList();

            _source.Resources = partialManagerSources.SelectMany(r1 => r1?.SelectMany(r2 => r2.Resources)).ToList();
            _source.Applications = partialManagerSources.SelectMany(r1 => r1?.SelectMany(r2 => r2.Applications)).ToList();

            // With no resources, no categories are reported on the reused source object.
            if (_source.Resources != null && _source.Resources.Count > 0)
            {
                // Example: resources with CategoryId 2, 2 and 5 give {2, 5}, so only categories
                // with id 2 or 5 are reported.
                _source.Categories = GetCategories(_source.Resources.Select(r => r.CategoryId).Distinct());
            }
            else
            {
                _source.Categories = GetCategories(Enumerable.Empty<int>());
            }

            if (_settings.EnableDebugOutput)
            {
                _log.Debug($"Time used to deliver source {sw.Elapsed.TotalMilliseconds} ms");
            }

            return _source;
        }

        protected List<Category> GetCategories(IEnumerable<int> categoryIds)
        {
            return _categories.Where(c => categoryIds.Any(id => id == c.CategoryId)).ToList();
        }

        public T GetPartialManager<T>()
        {
            // Matches the exact runtime type, so a subclass of T is not found; Single throws when
            // there is no match or more than one.
            return (T)_partialManagers.Single(m => m.GetType() == typeof(T));
        }

        public int GetNextApplicationId()
        {
            // Interlocked because parallel processing tasks can draw ids at the same time.
            return Interlocked.Increment(ref _applicationId);
        }
    }
}
