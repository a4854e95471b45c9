namespace Gallerel.Agent.AzureLogicApps.Managers
{
    using Gallerel.Libraries.Contracts.DataContracts;
    using Gallerel.Libraries.Service.Contracts;
    using Gallerel.Agent.AzureLogicApps.Models;
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// Implements a manager for reading source data from Azure Logic Apps..
    /// </summary>
    /// <typeparam name="TS">.NET Generic <see cref="IServiceSettings"/> type.</typeparam>
    public class SourceManagerBase<TS> : ISourceManager where TS : IServiceSettings
    {
        /// <summary>
        /// <see cref="ILog"/>.
        /// </summary>
        protected static readonly ILog _log = LogManager.GetLogger("Source Manager");

        /// <summary>
        /// The source.
        /// </summary>
        protected readonly Source _source;

        /// <summary>
        /// The settings.
        /// </summary>
        protected readonly TS _settings;

        /// <summary>
        /// Partial managers.
        /// </summary>
        protected readonly List<IPartialManager> _partialManagers;

        /// <summary>
        /// Gets or sets the number of Applications found on Resources.
        /// </summary>
        protected int _applicationId;

        private readonly List<Category> _categories;

        /// <summary>
        /// Initializes a new instance of the <see cref="SourceManagerBase{T}"/> class.
        /// </summary>
        /// <param name="settings">Specific settings for <see cref="TS"/>.</param>
        /// <param name="defaultSource">Source with default values for unexpanded Armatura data structures.</param>
        /// <param name="partialManagers">Partial managers.</param>
        public SourceManagerBase(ref TS settings, Source defaultSource, List<IPartialManager> partialManagers)
        {
            _settings = settings;
            // Only the default extensions are copied. Categories are kept apart so each collection
            // can filter them, and every call fills and returns this same Source instance.
            _source = new Source { Extensions = defaultSource.Extensions };
            _categories = defaultSource.Categories;
            _partialManagers = partialManagers;
        }

        /// <summary>
        /// Gets the Source from from Azure Logic Apps.
        /// </summary>
        /// <returns><see cref="Source"/>.</returns>
        public virtual Source GetSource()
        {
            var sw = this.StartGetSource();

            return this.EndGetSource(sw);
        }

        /// <summary>
        /// Preparations for retrieving source.
        /// </summary>
        /// <returns>Stopwatch.</returns>
        protected Stopwatch StartGetSource()
        {
            // Ids restart with each collection, so the same application can get a different id on
            // a later call.
            this._applicationId = 0;
            var sw = new Stopwatch();
            sw.Start();

            return sw;
        }

        /// <summary>
        /// Finalize retrieval of source.
        /// </summary>
        /// <param name="sw">sw <see cref="Stopwatch"/>.</param>
        /// <returns><see cref="Source"/>.</returns>
        protected Source EndGetSource(Stopwatch sw)
        {
            // ToList runs each partial manager's GetPartialSource exactly once. Without it, both
            // SelectMany calls below would query every manager again.
            var partialResult = this._partialManagers.Select(pm => pm.GetPartialSource()).ToList();
            this._source.Resources = partialResult.SelectMany(r1 => r1.SelectMany(r2 => r2.Resources)).ToList();
            this._source.Applications = partialResult.SelectMany(r1 => r1.SelectMany(r2 => r2.Applications)).ToList();

            // Gets Categories from Resources
            this._source.Categories = this.GetCategories(
                this._source.Resources.Select(r => r.CategoryId).Distinct());

            var settings = this._settings;
            if (settings.EnableDebugOutput)
            {
                // The elapsed time includes querying every partial manager.
                _log.Debug($"Time used to deliver source {sw.Elapsed.TotalMilliseconds} ms");
            }

            return this._source;
        }

        /// <summary>
        /// Gets a List of <see cref="Category"/> connected to <see cref="Resource"/>.
        /// </summary>
        /// <param name="categoryIds">Interesting category ids.</param>
        /// <returns><see cref="List{Category}"/>.</returns>
        protected List<Category> GetCategories(IEnumerable<int> categoryIds)
        {
            // The result keeps the order of the default categories and drops those no resource
            // uses. With no resources it is empty.
            return this._categories.Where(c => categoryIds.Any(id => id == c.CategoryId))
                .ToList();
        }

        /// <summary>
        /// Gets a generic type connected to the Source from Armatura API.
        /// </summary>
        /// <typeparam name="T">Type of <see cref="IPartialManager"/>.</typeparam>
        /// <returns>Partial <see cref="IPartialManager"/> if found.</returns>
        public T GetPartialManager<T>()
        {
            // Single throws when no manager, or more than one, has exactly type T. Subclasses of T
            // do not match. The cast goes through object because T has no constraint.
            return (T)(object)this._partialManagers.Single(m => m.GetType() == typeof(T));
        }

        /// <summary>
        /// Gets next <see cref="Application.ApplicationId"/>.
        /// </summary>
        /// <returns>New <see cref="Application.ApplicationId"/>.</returns>
        public int GetNextApplicationId()
        {
            // Interlocked keeps ids distinct when partial managers ask for them concurrently.
            // After the reset in StartGetSource the first id handed out is 1.
            return Interlocked.Increment(ref this._applicationId);
        }
    }
}
