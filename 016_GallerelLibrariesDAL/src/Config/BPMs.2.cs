namespace Gallerel.Libraries.DAL.Config
{
    using Dapper;

    using Gallerel.Libraries.DAL.Base;
    using Gallerel.Libraries.DAL.TableTypes;
    using Gallerel.Libraries.Model;
    using Gallerel.Libraries.Model.Config;
    using Gallerel.Libraries.Model.Config.Extensions;

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Transactions;

    /// <summary>
    ///    Defines the <see cref="BPMs" /></summary>
    /// <seealso cref="DataAccess" />
    public class BPMs : Base.DataAccess
    {
        /// <summary>
        ///    Need to contain a list of all data to use for Dapper type mapping for the query.</summary>
        private List<Base.DataAccess.QueryMultiSelectData<BPM>> _dataToFetch;

        private List<Base.DataAccess.QueryMultiSelectData<BPM>> _dataToFetch_WithCustomMetaData;

        /// <summary>
        ///    Initializes a new instance of the <see cref="BPMs" /> class.</summary>
        /// <param name="connectionString">    The <see cref="string" /></param>
        /// <param name="currentUser">          The <see cref="string" /></param>
        public BPMs(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
        }

        #region Public methods

        /// <summary>
        /// Select all BPMs within database.
        /// </summary>
        /// <returns></returns>
        public List<BPM> SelectAll(bool includeDeleted, int numberOfItems = -1, int page = -1, string filter = "",
            List<int> domainIds = null, List<int> serviceIds = null, List<CustomMetaDataFilter> customMetaDataFilters = null, string orderBy = null, int? logViewId = null)
        {
            // Default query
            // Note: No need for global type conversions, handled at Program.cs.
            DynamicParameters parameters = this.GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);

            // Need to convert List<int> to a datatable before sent to SQL Server.
            parameters.AddIntTable(domainIds, "domainIds");
            parameters.AddIntTable(serviceIds, "serviceIds");

            // Need to convert List<CustomMetaDataFilter> to a datatable before sent to SQL Server.
            parameters.AddCustomMetaDataFilters(customMetaDataFilters, "customMetaDataFilters");

            parameters.Add("@logViewId", logViewId);

            // The key selector groups child rows under each BPM by BPMId, so every returned BPM
            // must have a non-null id.
            return QueryMultiSelect(
                parameters,
                "cnfg_BPMs_SelectAll",
                this.GetDataToFetch(true),
                b => b.BPMId.Value);
        }

        /// <summary>
        /// The filter arguments must match those given to SelectAll, so the count agrees with the
        /// paged list.
        /// </summary>
        public int CountAll(bool includeDeleted, string filter = "", List<int> domainIds = null, List<int> serviceIds = null, List<CustomMetaDataFilter> customMetaDataFilters = null, int? logViewId = null)
        {
            // Default query
            // Note: No need for global type conversions, handled at Program.cs.
            DynamicParameters parameters = GetDefaultCountParameters(includeDeleted, filter);

            // Need to convert List<int> to a datatable before sent to SQL Server.
            parameters.AddIntTable(domainIds, "domainIds");
            parameters.AddIntTable(serviceIds, "serviceIds");
            parameters.AddCustomMetaDataFilters(customMetaDataFilters, "customMetaDataFilters");

            parameters.Add("@logViewId", logViewId);

            return Count(parameters, "cnfg_BPMs_CountAll");
        }

        /// <summary>
        /// Gets the required BPM based on given BPM id.
        /// </summary>
        /// <param name="bpmId">The BPM id.</param>
        /// <returns></returns>
        public BPM SelectById(int bpmId)
        {
            // Default query
            // Note: No need for global type conversions, handled at Program.cs.
            var parameters = new DynamicParameters();

            parameters.Add("@bpmId", bpmId);

            // We want full details
            parameters.Add("@simple", 0);

            // An id that doesn't exist gives null rather than an exception.
            return QueryMultiSelect(
                 parameters,
                 "cnfg_BPMs_SelectById",
                 GetDataToFetch(), b => b.BPMId.Value).FirstOrDefault();
        }

        /// <summary>
        /// Gets the BPMs from DB based on given BPM name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="lightModel">if set to <c>true</c> [light model].</param>
        /// <returns></returns>
        public BPM SelectByName(string name, bool lightModel = true)
        {
            // Default query
            // Note: No need for global type conversions, handled at Program.cs.
            var parameters = new DynamicParameters();

            parameters.Add("@name", name);

            // We want a summary of BPM details -or- full list
            parameters.Add("@simple", lightModel);

            // The light model skips the multi-result readers, so lanes, phases and other child
            // lists are not filled in.
            if (lightModel)
            {
                return this.QueryLight<BPM>(
                    parameters,
                     "cnfg_BPMs_SelectByName").FirstOrDefault();
            }
            else
            {
                return QueryMultiSelect(
                    parameters,
                    "cnfg_BPMs_SelectByName",
                    GetDataToFetch(), b => b.BPMId.Value).FirstOrDefault();
            }
        }

        /// <summary>
        /// Inserts the specified BPM in the database.
        /// </summary>
        /// <param name="bpm">The BPM.</param>
        /// <returns></returns>
        public BPM Insert(BPM bpm, Guid correlationId)
        {
            // IsActive and deleted flags are left out on insert, so the database decides their
            // starting values.
            var parameters = this.GetDefaultInsertUpdateParameters(bpm, correlationId, false);

            var customMetaDatas = new CustomMetaDatas(this.connectionString, this.currentUser);

            BPM bpmJustInserted;

            // The BPM row, its log view links and its custom metadata are committed together; if
            // any step throws before Complete, disposing the scope rolls them all back.
            using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required))
            {
                // Insert the BPM and return BPM id
                bpmJustInserted = this.QueryLight<BPM>(parameters,
                            "cnfg_BPMs_Insert").Single();

                WithoutTransaction_MergeLogViews(bpmJustInserted.BPMId.Value, bpm.LogViews, correlationId);
                bpm.BPMId = bpmJustInserted.BPMId;
                customMetaDatas.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(bpm, null, correlationId);

                transactionScope.Complete();
            }

            // Read back after commit so the caller gets the stored state, including children
            // rebuilt by the database.
            return SelectById(bpmJustInserted.BPMId.Value);
        }

        /// <summary>
        /// Updates the specified BPM.
        /// </summary>
        /// <param name="bpm">The BPM.</param>
        /// <param name="correlationId">The correlation id.</param>
        /// <returns></returns>
        public BPM Update(BPM bpm, Guid correlationId)
        {
            var customMetaDatas = new CustomMetaDatas(this.connectionString, this.currentUser);
            var parameters = this.GetDefaultInsertUpdateParameters(bpm, correlationId);
            parameters.Add("@bpmId", bpm.BPMId);

            using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required))
            {
                // Get all current objects
                List<CustomMetaData> customMetaDataFromServer = customMetaDatas.SelectByBPMId(bpm.BPMId.Value);

                // Remove them
                customMetaDatas.WithoutTransaction_DeleteCustomMetaDatasForIRepositoryItem(bpm, customMetaDataFromServer, correlationId);

                // Update the BPM and return BPM id
                this.QueryLight<BPM>(parameters,
                        "cnfg_BPMs_Update").Single();

                // Merge message views
                WithoutTransaction_MergeLogViews(bpm.BPMId.Value, bpm.LogViews, correlationId);

                // Add the new 
                customMetaDatas.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(bpm, customMetaDataFromServer, correlationId);

                transactionScope.Complete();
            }
            // Reloaded outside the scope, so the result reflects the committed update.
            return SelectById(bpm.BPMId.Value);
        }

        /// <summary>
        /// Deletes the specified BPM id.
        /// </summary>
        /// <param name="bpmId">The BPM id.</param>
        /// <param name="correlationId">The correlation id.</param>
        public void Delete(int bpmId, Guid correlationId)
        {
            var parameters = new DynamicParameters();

            parameters.Add("@bpmId", bpmId);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            this.Execute(parameters,
                    "cnfg_BPMs_Delete");
        }

        public void Restore(int bpmId, Guid correlationId)
        {
            var parameters = new DynamicParameters();

            parameters.Add("@bpmId", bpmId);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            this.Execute(parameters,
                    "cnfg_BPMs_Restore");
        }

        #endregion Public methods

        #region Private methods

        private void WithoutTransaction_MergeLogViews(int bpmId, List<LogView> logViews, Guid correlationId)
        {
            // A null list means leave the links unchanged; an empty list still goes to the
            // procedure, which may then drop every linked view.
            if (logViews == null)
            {
                return;
            }

            DynamicParameters parameters = new DynamicParameters();

            parameters.Add("@bpmId", bpmId);
            // Duplicates are removed before building the table, so the same log view given twice
            // is sent only once.
            parameters.AddIdTable(logViews.GetUniqueItemIds(), "messageViewIds");
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            Execute(
                parameters,
                "cnfg_BPMs_MergeMessageViews");
        }

        /// <summary>
        /// Gets the default insert update parameters for API.
        /// </summary>
        /// <returns></returns>
        private DynamicParameters GetDefaultInsertUpdateParameters(BPM bpm, Guid correlationId, bool includeIsActiveAndDeleted = true)
        {
            var parameters = base.GetDefaultInsertUpdateParameters(bpm, correlationId, includeIsActiveAndDeleted);

            parameters.Add("@width", bpm.Width);
            parameters.Add("@height", bpm.Height);

            // Need to convert List<BPMConnector> to a datatable before sent to SQL Server.
            parameters.AddBPMConnectors(bpm.Connectors);

            // Need to convert List<BPMPhase> to a datatable before sent to SQL Server.
            parameters.AddBPMPhases(bpm.Phases);

            // Need to convert List<BPMLane> to a datatable before sent to SQL Server.
            parameters.AddBPMLanes(bpm.Lanes);

            // Services and processes are sent flat across all lanes; lanes with a null list are
            // skipped, and with no lanes at all these tables are never added.
            if (bpm.Lanes != null)
            {
                // Need to convert List<BPMService> to a datatable before sent to SQL Server.
                parameters.AddBPMServices(bpm.Lanes
                                        .Where(l => l.Services != null)
                                        .SelectMany(l => l.Services)
                                        .ToList());

                // Need to convert List<BPMProcess> to a datatable before sent to SQL Server.
                parameters.AddBPMProcesses(bpm.Lanes
                                        .Where(l => l.Processes != null)
                                        .SelectMany(l => l.Processes)
                                        .ToList());
            }

            return parameters;
        }

        /// <summary>
        /// Gets the data to fetch.
        /// </summary>
        /// <returns></returns>
        private List<Base.DataAccess.QueryMultiSelectData<BPM>> GetDataToFetch(bool withCustomMetaData = false)
        {
            // Both cached lists are built together on the first call and reused for the lifetime
            // of this instance, so a check on one covers both. The order of entries must match the
            // order of result sets the stored procedures return: connectors, phases, lanes,
            // services, processes, then one extra set.
            if (_dataToFetch_WithCustomMetaData == null)
            {
                var arrayOfQueryMultiSelect = new List<Base.DataAccess.QueryMultiSelectData<BPM>>
                {
                      this.MakeReadMethod<BPM, BPMConnector>(
                        this.BPMConnectorReader,
                        null, null,"Connectors"),

                    this.MakeReadMethod<BPM, BPMPhase>(
                        this.BPMPhaseReader,
                        null, null, "Phases"),

                    this.MakeReadMethod<BPM, BPMLane>(
                        this.BPMLaneReader,
                        null, null, "Lanes"),

                     this.MakeReadMethod<BPM, BPMService>(
                        this.BPMServiceReader,
                        null, null),

                      this.MakeReadMethod<BPM, BPMProcess>(
                        this.BPMProcessReader,
                        null, null)
                };

                // The list-all query ends with a custom metadata result set, while the single-item
                // queries end with linked log views; each copy starts from the same five shared
                // readers and appends its own last reader.
                _dataToFetch_WithCustomMetaData = new List<QueryMultiSelectData<BPM>>(arrayOfQueryMultiSelect)
                {
                      // Custom metadata
                    this.MakeReadMethod<BPM, CustomMetaData>(
                    this.DefaultReadMethod_CustomMetaDataFilterResult,
                    null, null),
                };

                // Log views have no custom reader here; they are mapped by the "MessageViewId"
                // column.
                _dataToFetch = new List<QueryMultiSelectData<BPM>>(arrayOfQueryMultiSelect)
                {
                    this.MakeReadMethod<BPM, LogView>(
                    null, "MessageViewId",
                    null),
                };
            }

            if (withCustomMetaData)
            {
                return _dataToFetch_WithCustomMetaData;
            }

            return _dataToFetch;
        }

        /// <summary>
        /// Reads the BPM connectors.
        /// </summary>
        /// <param name="tpl">Tuple to check Id and given action to perform insert on BPM.</param>
        /// <param name="iD">id.</param>
        /// <param name="g">g.</param>
        private void BPMConnectorReader(Base.DataAccess.QueryMultiSelectData<BPM> tpl, Dictionary<int, BPM> iD, SqlMapper.GridReader g)
        {
            foreach (BPMConnector item in g.Read<BPMConnector>(buffered: true))
            {
                // Every row must belong to a BPM already read in the first result set, otherwise
                // the dictionary lookup throws KeyNotFoundException.
                iD[item.BPMId].Connectors.Add(item);
            }
        }

        /// <summary>
        /// Reads the BPM phases.
        /// </summary>
        /// <param name="tpl">Tuple to check Id and given action to perform insert on BPM.</param>
        /// <param name="iD">id.</param>
        /// <param name="g">g.</param>
        private void BPMPhaseReader(Base.DataAccess.QueryMultiSelectData<BPM> tpl, Dictionary<int, BPM> iD, SqlMapper.GridReader g)
        {
            foreach (BPMPhase item in g.Read<BPMPhase>(buffered: true))
            {
                iD[item.BPMId].Phases.Add(item);
            }
        }

        /// <summary>
        /// Reads the BPM lanes.
        /// </summary>
        /// <param name="tpl">Tuple to check Id and given action to perform insert on BPM.</param>
        /// <param name="iD">id.</param>
        /// <param name="g">g.</param>
        private void BPMLaneReader(Base.DataAccess.QueryMultiSelectData<BPM> tpl, Dictionary<int, BPM> iD, SqlMapper.GridReader g)
        {
            foreach (var item in g.Read<BPMLane>(buffered: true))
            {
                // The service and process readers add straight into these lists without null
                // checks, so every lane read here must get fresh empty lists before those readers
                // run.
                item.Services = new List<BPMService>();
                item.Processes = new List<BPMProcess>();

                // Add the lane, services and processes...
                iD[item.BPMId].Lanes.Add(item);
            }
        }

        /// <summary>
        /// Reads the BPM services.
        /// </summary>
        /// <param name="tpl">Tuple to check Id and given action to perform insert on BPM.</param>
        /// <param name="iD">id.</param>
        /// <param name="g">g.</param>
        private void BPMServiceReader(Base.DataAccess.QueryMultiSelectData<BPM> tpl, Dictionary<int, BPM> iD, SqlMapper.GridReader g)
        {
            foreach (var item in g.Read<BPMService>(buffered: true))
            {
                // Lanes is indexed by position, so LaneId must be the lane's zero-based index in
                // the order the lane result set returned them; the lane reader must run before
                // this one, or the index is out of range or Services is null.
                iD[item.BPMId].Lanes[item.LaneId].Services.Add(item);
            }
        }

        /// <summary>
        /// Reads the BPM processes.
        /// </summary>
        /// <param name="tpl">Tuple to check Id and given action to perform insert on BPM.</param>
        /// <param name="iD">id.</param>
        /// <param name="g">g.</param>
        private void BPMProcessReader(Base.DataAccess.QueryMultiSelectData<BPM> tpl, Dictionary<int, BPM> iD, SqlMapper.GridReader g)
        {
            foreach (var item in g.Read<BPMProcess>(buffered: true))
            {
                // Same rule as services: LaneId is used as the list index into Lanes, so lanes
                // must already be loaded in matching order, and each lane's Processes list must
                // have been created by the lane reader.
                iD[item.BPMId].Lanes[item.LaneId].Processes.Add(item);
            }
        }

        #endregion Private methods


        /// <summary>
        /// Return light details about the BPMs requested.
        /// </summary>
        /// <param name="bpmIds"></param>
        /// <returns></returns>
        public List<BPM> GetLightByBPMIds(List<int> bpmIds, bool includeDeleted)
        {
            // Default query
            // Note: No need for global type conversions, handled at Program.cs.
            var parameters = new DynamicParameters();

            // The ids go in as one table parameter, so any number of them takes a single round
            // trip.
            parameters.AddIdTable(bpmIds, "bpmIds");
            parameters.Add("@includeDeleted", includeDeleted);

            return QueryLight<BPM>(
                parameters,
                "cnfg_BPMs_SelectLightByBPMIds");
        }
    }
}
