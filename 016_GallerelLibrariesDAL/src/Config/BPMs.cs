/*
 * Reads and writes business process maps through named stored procedures, building Dapper
 * parameters that include table-valued parameters for filters and for a map's connectors, phases,
 * lanes, services and processes. Full reads go through QueryMultiSelect with a cached list of
 * readers, one per result set, that attach child rows to their parent map by id; light reads skip
 * those readers. Insert and Update run the main procedure, the log view merge, the custom metadata
 * writes and the tag writes inside one TransactionScope. They then re-read the map with SelectById
 * after the scope ends. The two reader lists are built together on first use and shared by every
 * later read on the instance.
 */
using Dapper;

using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Extensions;
using Gallerel.Libraries.StaticLoggerFactory;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;


namespace Gallerel.Libraries.DAL.Config
{
    /// <summary>
    ///     Data handler for cnfg_BPMs
    /// </summary>
    public class BPMs : DataAccess
    {
        /// <summary>
        /// Cached reader list that ends with log views and then tags; it is filled together with
        /// the list below on the first GetDataToFetch call.
        /// </summary>
        private List<QueryMultiSelectData<BPM>> _dataToFetch;
        /// <summary>
        /// Cached reader list that ends with custom metadata filter results and then tags, in place
        /// of log views.
        /// </summary>
        private List<QueryMultiSelectData<BPM>> _dataToFetch_WithCustomMetaData;

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="connectionString">String containing the Connection to the database</param>
        /// <param name="currentUser">Current logged in user (from MonitorClientSession)</param>
        public BPMs(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
        }

        /// <summary>
        ///     SelectAll on the form.
        /// </summary>
        /// <returns>List of BPMs</returns>
        public List<BPM> SelectAll(bool includeDeleted, int numberOfItems = -1, int page = -1, string filter = "",
            List<int> domainIds = null, List<int> serviceIds = null,
            List<CustomMetaDataFilter> customMetaDataFilters = null,
            string orderBy = null, int? logViewId = null, List<int> tagIds = null)
        {
            // numberOfItems and page default to -1 and are passed unchanged to the shared helper
            // with the filter text and ordering.
            DynamicParameters p = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);

            IntArrayTableType.AddIntTable(p, domainIds, "domainIds");
            IntArrayTableType.AddIntTable(p, serviceIds, "serviceIds");
            CustomMetaDataFilterTableType.AddCustomMetaDataFilters(p, customMetaDataFilters, "customMetaDataFilters");

            // Added even when null, so the procedure always receives the parameter.
            p.Add("@logViewId", logViewId);
            AddTagIdsFilter(p, tagIds);

            // Uses the custom metadata reader list, so listed maps carry custom metadata results
            // but no log views. The key selector reads BPMId.Value, which throws for a row without
            // an id.
            return QueryMultiSelect(p, "cnfg_BPMs_SelectAll", GetDataToFetch(true), b => b.BPMId.Value);
        }

        /// <summary>
        ///     Count All
        /// </summary>
        /// <returns>Number of BPMs</returns>
        public int CountAll(bool includeDeleted, string filter = "", List<int> domainIds = null,
            List<int> serviceIds = null, List<CustomMetaDataFilter> customMetaDataFilters = null,
            int? logViewId = null, List<int> tagIds = null)
        {
            // Takes the same filters as SelectAll without paging or ordering, so a count describes
            // the same set that SelectAll pages through.
            DynamicParameters p = GetDefaultCountParameters(includeDeleted, filter);

            IntArrayTableType.AddIntTable(p, domainIds, "domainIds");
            IntArrayTableType.AddIntTable(p, serviceIds, "serviceIds");
            CustomMetaDataFilterTableType.AddCustomMetaDataFilters(p, customMetaDataFilters, "customMetaDataFilters");

            p.Add("@logViewId", logViewId);
            AddTagIdsFilter(p, tagIds);

            return Count(p, "cnfg_BPMs_CountAll");
        }

        /// <summary>
        ///     SelectById on the form.
        /// </summary>
        /// <returns>The BPM</returns>
        public BPM SelectById(int bpmId)
        {
            DynamicParameters p = new();
            p.Add("@bpmId", bpmId);
            // 0 asks the procedure for the full multi-result shape that the log view reader list
            // below expects.
            p.Add("@simple", 0);

            return QueryMultiSelect(p, "cnfg_BPMs_SelectById", GetDataToFetch(), bpm => bpm.BPMId.Value).FirstOrDefault();
        }

        /// <summary>
        ///     SelectByName on the form.
        /// </summary>
        public BPM SelectByName(string name, bool lightModel = true)
        {
            DynamicParameters p = new();

            p.Add("@name", name);
            // The same procedure serves both shapes, so the read path chosen below must match the
            // flag sent here.
            p.Add("@simple", lightModel);

            if (lightModel)
            {
                // FirstOrDefault gives null when no map has that name.
                return QueryLight<BPM>(p, "cnfg_BPMs_SelectByName").FirstOrDefault();
            }

            return QueryMultiSelect(p, "cnfg_BPMs_SelectByName", GetDataToFetch(), bpm => bpm.BPMId.Value)
                .FirstOrDefault();
        }

        /// <summary>
        ///     Insert BPM
        /// </summary>
        public BPM Insert(BPM bpm, Guid correlationId)
        {
            // false leaves out the active and deleted flags for a new map.
            DynamicParameters p = GetDefaultInsertUpdateParameters(bpm, correlationId, false);

            // Built with the same connection string and user, so its writes run inside the scope
            // opened below.
            CustomMetaDatas _customMetaDatas = new(connectionString, currentUser);

            BPM result;

            // Required joins an ambient transaction if there is one. If an exception skips
            // Complete, every write in the block is rolled back together.
            using (TransactionScope scope = new(TransactionScopeOption.Required))
            {
                // Single throws unless the procedure returns exactly one row, which aborts the
                // scope.
                result = QueryLight<BPM>(p, "cnfg_BPMs_Insert").Single();

                // Set MessageViews
                WithoutTransaction_MergeLogViews(result.BPMId.Value, bpm.LogViews, correlationId);

                // The new id is copied onto the incoming model so that the metadata and tag steps,
                // which read it from bpm, target the inserted row.
                bpm.BPMId = result.BPMId;

                // Handle CustomMetaDatas
                _customMetaDatas.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(bpm, null,
                    correlationId);

                WithoutTransaction_SetTagsForItem(bpm, correlationId);
                scope.Complete();
            }

            // Runs after the scope is disposed, so it returns the stored map with all its child
            // data.
            return SelectById(result.BPMId.Value);
        }

        /// <summary>
        ///     Update BPM
        /// </summary>
        public BPM Update(BPM bpm, Guid correlationId)
        {
            CustomMetaDatas _customMetaDatas = new(connectionString, currentUser);

            // The default true includes the active and deleted flags, unlike Insert.
            DynamicParameters p = GetDefaultInsertUpdateParameters(bpm, correlationId);
            p.Add("@bpmId", bpm.BPMId);
            using (TransactionScope scope = new(TransactionScopeOption.Required))
            {
                // Do this first BPM might be deleted
                List<CustomMetaData> customMetaDatas = _customMetaDatas.SelectByBPMId(bpm.BPMId.Value);
                // Existing custom metadata is loaded and cleared before the update runs. The same
                // list is then passed to the insert-or-update call below.
                _customMetaDatas.WithoutTransaction_DeleteCustomMetaDatasForIRepositoryItem(bpm, customMetaDatas,
                    correlationId);

                // Single throws unless exactly one row comes back, which rolls back the metadata
                // deletion above.
                var result = QueryLight<BPM>(p, "cnfg_BPMs_Update").Single();

                // Set MessageViews
                WithoutTransaction_MergeLogViews(bpm.BPMId.Value, bpm.LogViews, correlationId);

                _customMetaDatas.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(bpm, customMetaDatas,
                    correlationId);

                // Tags are written last, still inside the scope.
                WithoutTransaction_SetTagsForItem(bpm, correlationId);

                scope.Complete();
            }

            return SelectById(bpm.BPMId.Value);
        }

        /// <summary>
        ///     Delete BPM
        /// </summary>
        public void Delete(int bpmId, Guid correlationId)
        {
            DynamicParameters p = new();
            p.Add("@bpmId", bpmId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            // Delete and Restore each run one procedure outside any TransactionScope, recording
            // the current user and correlation id.
            Execute(p, "cnfg_BPMs_Delete");
        }

        /// <summary>
        ///     Restore
        /// </summary>
        public void Restore(int bpmId, Guid correlationId)
        {
            DynamicParameters p = new();
            p.Add("@bpmId", bpmId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_BPMs_Restore");
        }

        /// <summary>
        ///     Merge Log Views
        /// </summary>
        private void WithoutTransaction_MergeLogViews(int bpmId, List<LogView> logViews, Guid correlationId)
        {
            // A null list leaves the map's log view links untouched. An empty list still runs the
            // merge, with an empty id table.
            if (logViews is null)
            {
                return;
            }

            DynamicParameters p = new();

            p.Add("@bpmId", bpmId);

            // The ids from GetUniqueItemIds are sent under the messageViewIds name that the merge
            // procedure takes.
            IdArrayTableType.AddIdTable(p, logViews.GetUniqueItemIds(), "messageViewIds");

            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_BPMs_MergeMessageViews");
        }

        /// <summary>
        ///     BPM insert / update parameters
        /// </summary>
        private new DynamicParameters GetDefaultInsertUpdateParameters(BPM bpm, Guid correlationId,
            bool includeIsActiveAndDeleted = true)
        {
            // Hides the base helper. The base supplies the common fields, and this adds the size
            // and the child tables.
            DynamicParameters p = base.GetDefaultInsertUpdateParameters(bpm, correlationId, includeIsActiveAndDeleted);

            p.Add("@width", bpm.Width);
            p.Add("@height", bpm.Height);


            // Arrays
            BPMConnectorsTableType.AddBPMConnectors(p, bpm.Connectors);
            BPMPhasesTableType.AddBPMPhases(p, bpm.Phases);
            BPMLanesTableType.AddBPMLanes(p, bpm.Lanes);

            // With no lanes, no service or process tables are added. Lanes whose lists are null
            // are skipped.
            if (bpm.Lanes != null)
            {
                // Services from all lanes are flattened into one table. For example, lanes holding
                // 2 and 3 services give a single 5-row table.
                List<BPMService> services = bpm.Lanes.Where(l => l.Services != null).SelectMany(l => l.Services)
                    .ToList();
                BPMServicesTableType.AddBPMServices(p, services);
                List<BPMProcess> processes = bpm.Lanes.Where(l => l.Processes != null).SelectMany(l => l.Processes)
                    .ToList();
                BPMProcessesTableType.AddBPMProcesses(p, processes);
            }

            return p;
        }

        /// <summary>
        ///     Retrieve all extra fields.
        /// </summary>
        /// <returns>Extra fields for a given BPM</returns>
        private List<QueryMultiSelectData<BPM>> GetDataToFetch(bool withCustomMetaData = false)
        {
            // Only one list is checked, because both are always built together in this block.
            if (_dataToFetch_WithCustomMetaData == null)
            {
                // Reader order must match the order of the result sets the procedures return.
                // Services and processes come after lanes because their readers look up lanes
                // already added.
                List<QueryMultiSelectData<BPM>> tmp =
                [
                    MakeReadMethod<BPM, BPMConnector>(BPMConnectorReader, null, null, "Connectors"),
                    MakeReadMethod<BPM, BPMPhase>(BPMPhaseReader, null, null, "Phases"),
                    MakeReadMethod<BPM, BPMLane>(BPMLaneReader, null, null, "Lanes"),
                    MakeReadMethod<BPM, BPMService>(BPMServiceReader, null, null),
                    MakeReadMethod<BPM, BPMProcess>(BPMProcessReader, null, null)
                ];

                _dataToFetch_WithCustomMetaData =
                [
                    .. tmp,
                    MakeReadMethod<BPM, CustomMetaData>(DefaultReadMethod_CustomMetaDataFilterResult<BPM>)
                ];

                // The plain list adds log views keyed by MessageViewId instead of custom metadata.
                _dataToFetch =
                [
                    .. tmp,
                    MakeReadMethod<BPM, LogView>(null, "MessageViewId"),
                ];

                // The tags reader is appended last to both lists, so tags must be the final result
                // set.
                _dataToFetch.Add(MakeTagsReadMethod<BPM>());
                _dataToFetch_WithCustomMetaData.Add(MakeTagsReadMethod<BPM>());
            }


            return withCustomMetaData ? _dataToFetch_WithCustomMetaData : _dataToFetch;
        }


        /// <summary>
        /// iD maps BPMId to the maps already read. A child row whose BPMId is not among them throws
        /// KeyNotFoundException.
        /// </summary>
        private void BPMConnectorReader(QueryMultiSelectData<BPM> tpl, Dictionary<int, BPM> iD, SqlMapper.GridReader g)
        {
            foreach (BPMConnector i in g.Read<BPMConnector>(true))
            {
                iD[i.BPMId].Connectors.Add(i);
            }
        }

        private void BPMPhaseReader(QueryMultiSelectData<BPM> tpl, Dictionary<int, BPM> iD, SqlMapper.GridReader g)
        {
            foreach (BPMPhase i in g.Read<BPMPhase>(true))
            {
                iD[i.BPMId].Phases.Add(i);
            }
        }

        private void BPMLaneReader(QueryMultiSelectData<BPM> tpl, Dictionary<int, BPM> iD, SqlMapper.GridReader g)
        {
            foreach (BPMLane i in g.Read<BPMLane>(true))
            {
                // Fresh empty lists let the service and process readers add to every lane without
                // null checks.
                i.Services = [];
                i.Processes = [];
                iD[i.BPMId].Lanes.Add(i);
            }
        }

        private void BPMServiceReader(QueryMultiSelectData<BPM> tpl, Dictionary<int, BPM> iD, SqlMapper.GridReader g)
        {
            foreach (BPMService i in g.Read<BPMService>(true))
            {
                // Uses LaneId as the indexer of the map's Lanes, so the matching lane must already
                // have been added by the lane reader.
                iD[i.BPMId].Lanes[i.LaneId].Services.Add(i);
            }
        }

        private void BPMProcessReader(QueryMultiSelectData<BPM> tpl, Dictionary<int, BPM> iD, SqlMapper.GridReader g)
        {
            foreach (BPMProcess i in g.Read<BPMProcess>(true))
            {
                // Processes are attached the same way as services, through LaneId on the parent
                // map's Lanes.
                iD[i.BPMId].Lanes[i.LaneId].Processes.Add(i);
            }
        }

        /// <summary>
        ///     Get BPMs (Light) by list of BPM Ids
        /// </summary>
        /// <returns>List of BPMs</returns>
        public List<BPM> GetLightByBPMIds(List<int> bpmIds, bool includeDeleted)
        {
            // A light read that returns maps without connectors, phases, lanes, log views,
            // metadata or tags.
            DynamicParameters p = new();
            IdArrayTableType.AddIdTable(p, bpmIds, "bpmIds");
            p.Add("@includeDeleted", includeDeleted);

            return QueryLight<BPM>(p, "cnfg_BPMs_SelectLightByBPMIds");
        }
    }
}
