/*
 * Exposes HTTP endpoints under api/LogDatabases for listing, reading, adding, editing, deleting
 * and reporting on log database registrations, and hands storage and SQL checks to
 * LogDatabasesManager. Each action builds its response through ApiCollectionHelper: 200 or 201
 * with an ApiCollection, 400 with the collected validation errors, or 404 when the id is unknown,
 * and most actions also catch exceptions and return a logged 500. Add and Edit share
 * VerifyDatabase, which checks that the target database is available and consistent either on its
 * own server or on the availability group replicas found through the configuration connection
 * string. GetDacPacFileVersion asks the logging service artifact for the expected schema version,
 * while List adds the deployed version to each reachable database. SetReadOnly and UnsetReadOnly
 * change the read-only flag on every database whose end date has passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Sql;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Api.v4.LogDatabaseReport;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Core;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Artifacts.Extensions;
using Gallerel.Libraries.Utils;
using Gallerel.WebAPICore.Helpers;
using Version = System.Version;

namespace Gallerel.WebApiCore.ApiControllers
{
    /// <summary>
    ///     Controller to Log Database Configurations
    /// </summary>
    [ApiController]
    [Route("api/LogDatabases")]
    public class LogDatabasesController : ControllerBase
    {
        /// <summary>
        /// Configuration database connection string, read once per controller instance;
        /// VerifyDatabase uses it to ask SQL Server whether an availability group exists.
        /// </summary>
        private readonly string _connectionString;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ILogger<LogDatabasesController> _logger;
        private readonly LogDatabasesManager _logDatabasesManager;
        private readonly SystemParameterManager _systemParameterManager;
        internal static string RoutePrefix = "LogDatabases";

        /// <summary>
        ///     LogDatabasesController constructor that receives DI implementations
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="logDatabasesManager"></param>
        /// <param name="connectionStringsSettingsModelSnapshot"></param>
        /// <param name="httpClientFactory"></param>
        /// <param name="systemParameterManager"></param>
        public LogDatabasesController(ILogger<LogDatabasesController> logger, LogDatabasesManager logDatabasesManager, IOptionsSnapshot<ConnectionStringsSettingsModel> connectionStringsSettingsModelSnapshot, IHttpClientFactory httpClientFactory, SystemParameterManager systemParameterManager)
        {
            _logger = logger;
            _logDatabasesManager = logDatabasesManager;
            _httpClientFactory = httpClientFactory;
            _systemParameterManager = systemParameterManager;
            // IOptionsSnapshot is resolved per request, so this reads the configuration as it
            // stood when this controller instance was created.
            _connectionString = connectionStringsSettingsModelSnapshot.Value
                .GallerelConfigDatabaseConnectionString;
        }
        
        /// <summary>
        ///     Returns List&lt;Datatype&gt; of Log Database with version of DacPac added
        /// </summary>
        /// <returns></returns>
        [ProducesResponseType(200, Type = typeof(LogDatabase))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("")]
        [HttpGet]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> List(
            [FromServices] IOptionsSnapshot<ConnectionStringsSettingsModel> connectionsStringsSettingsModelSnapshot,
            int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
        {
            try
            {
                IList<LogDatabase> listOfLogDatabases = new List<LogDatabase>();


                var totalCount = 0;
                // The count uses the same filter as GetAll, so the pagination sent back describes
                // the filtered set rather than every stored database.
                totalCount = _logDatabasesManager.CountAll(filter);

                // When the helper does not accept this combination of total, page size and page,
                // GetAll is skipped and the empty list is still returned with 200 and the real
                // total.
                if (ValidationHelper.ValidPaginationGetAll(totalCount, numberOfItems, page))
                    listOfLogDatabases = _logDatabasesManager.GetAll(numberOfItems, page, filter, orderBy);


                if (listOfLogDatabases.Count > 0)
                {

                    // The connection string here comes from the injected snapshot parameter, not
                    // from the _connectionString field, although both read
                    // GallerelConfigDatabaseConnectionString.
                    var connectionString = connectionsStringsSettingsModelSnapshot.Value
                        .GallerelConfigDatabaseConnectionString;
                    // The loop shares one builder; its ConnectionString is read back for each
                    // database as the connection for the version lookup, while the target host and
                    // database name are passed separately.
                    var connectionStringBuilder = new SqlConnectionStringBuilder
                    {
                        ConnectionString = connectionString
                    };

                    // Populate valid addtional databaseproperties
                    foreach (var logDatabase in listOfLogDatabases)
                    {
                        // The try sits inside the loop, so a database that throws is logged and
                        // skipped and the remaining databases still get their version.
                        try
                        {
                            // Viable to continue, get more data
                            var dataBaseOk = _logDatabasesManager.IsAvailable(logDatabase);
                            // Unavailable databases get no Version entry, so a client has to read
                            // a missing key as an unknown version.
                            if (dataBaseOk)
                            {
                                var connectionStringForMonitorDatabase = connectionStringBuilder.ConnectionString;
                                // A cloud flag that is null or false selects Server, and only an
                                // explicit true selects Host; for example IsCloudServer = null
                                // with Server 'sql01' queries 'sql01'.
                                var host = !logDatabase.IsCloudServer.HasValue || !logDatabase.IsCloudServer.Value
                                    ? logDatabase.Server
                                    : logDatabase.Host;
                                var version = IMDatabase.GetVersionOfDeployedDacPac(connectionStringForMonitorDatabase,
                                    host, logDatabase.Database);
                                // The entry is appended to the properties the manager already
                                // returned, under the literal key 'Version', with the Version's
                                // ToString as its value, e.g. '1.2.3'.
                                logDatabase.DatabaseProperties.Add(new KeyValuePair<string, string>("Version",
                                    version.ToString()));
                            }
                        }
                        catch (Exception exception)
                        {
                            // The failure only reaches the log; the client sees nothing more than
                            // the missing Version entry for that database.
                            _logger.LogError(exception,
                                "Unable to get information about Log Database '{LogDataBases_List_Database}'",
                                logDatabase.DatabaseOnServerToString());
                        }
                    }
                }

                // Pagination is built from the filtered total, the requested page and the page
                // size, even when the list was left empty.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, listOfLogDatabases.ToList(), new Pagination(totalCount, page, numberOfItems), null);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // Any failure outside the per-database loop, such as in CountAll or GetAll,
                // becomes a 500 ApiCollection, and its message is also written to the log.
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "List Log Databases", ex);

                _logger.LogError(ex,
                    "Uri: '{LogDataBases_List_RequestUri}', {LogDataBases_List_ErrorMessage}",
                    HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        ///     Get the version of the DacPac file used for Log databases.
        /// </summary>
        /// <returns></returns>
        [ProducesResponseType(200, Type = typeof(LogDatabase))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("GetDacPacFileVersion")]
        [HttpGet]
        [Authorize(Policy = "Administrator")]
        public async Task<ActionResult<ApiCollection>> GetDacPacFileVersion()
        {
            try
            {
                // Fallback value: if the logging service cannot be reached or any step below
                // throws, the action still answers 200 with version 0.0.0.
                var dacPacVersion = new Version(0, 0, 0);
                // The inner try stops service failures from turning into a 500; only failures
                // while building the response reach the outer catch.
                try
                {
                    // Fetch latest from Logging Service
                    var artifactToUse = _systemParameterManager
                        .GetByKey(SystemParameterKeys.ProductArtifactsPath).Value
                        .GetArtifactFromJsonString(ArtifactTypes.LoggingService);

                    // The artifact parsed from the ProductArtifactsPath system parameter JSON
                    // tells the connection manager which logging service to call; Timeout is set
                    // to 9 before any request is made.
                    var apiConnection = new ApiConnectionManagerCore(_httpClientFactory, artifactToUse)
                        { Timeout = 9 };

                    // Make sure it's alive
                    var artifactIsAlive = await apiConnection.IsAlive();

                    // GetObject runs only after IsAlive reports true, so a dead service keeps the
                    // 0.0.0 default and the version request is never sent.
                    if (artifactIsAlive)
                        dacPacVersion = await apiConnection.GetObject<Version>("DacPacVersion", null, true);
                }
                catch (Exception exception)
                {
                    // The error is logged and swallowed, so the response cannot be told apart from
                    // a service that really reports 0.0.0.
                    _logger.LogError(exception, "Unable to get version of dacpac from Logging Service");
                }

                // The version, whether fetched or the 0.0.0 fallback, is wrapped in a 200
                // collection.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, dacPacVersion);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Get LogDatabase DacPac File Version", ex);

                _logger.LogError(ex,
                    "Uri: '{LogDataBases_GetDacPacFileVersion_RequestUri}', {LogDataBases_GetDacPacFileVersion_ErrorMessage}",
                    HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        ///     Returns List&lt;Datatype&gt; of Log Database containing only Id, StartDate, EndDate
        /// </summary>
        /// <returns></returns>
        [ProducesResponseType(200, Type = typeof(IEnumerable<LogDatabase>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("Dates")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> ListDates()
        {
            try
            {
                IList<LogDatabase> listOfLogDatabases = new List<LogDatabase>();


                var totalCount = 0;
                // Passing null counts every log database without a filter.
                totalCount = _logDatabasesManager.CountAll(null);

                // GetAll runs only when at least one database exists, and it is called with -1 for
                // both size and page; the response below then describes a single page that holds
                // all totalCount items.
                if (totalCount > 0)
                    listOfLogDatabases = _logDatabasesManager.GetAll(-1, -1, null, null);

                // Convert
                var collection = new Collection();
                var items = new List<Item>();

                // Each item is a new LogDatabase that carries only the id and the two dates, so no
                // other field reaches callers of this endpoint, which needs only the Authenticated
                // policy.
                foreach (var logDatabase in listOfLogDatabases)
                    items.Add(new Item
                    {
                        Data = new LogDatabase
                        {
                            LogDatabaseId = logDatabase.LogDatabaseId,
                            StartDate = logDatabase.StartDate,
                            EndDate = logDatabase.EndDate
                        }
                    });

                collection.Items = items;
                collection.Href = HttpContext.GetBaseRequestUri();
                // The pagination is written by hand as one page whose size equals the total; for
                // example 7 databases gives Page 1, NumberOfItems 7 and
                // TotalNumberOfItemsAvailable 7, and with no databases both counts are 0.
                collection.Pagination = new Pagination
                {
                    Page = 1,
                    NumberOfItems = totalCount,
                    TotalNumberOfItemsAvailable = totalCount
                };

                // Because the collection is assembled here, it is wrapped with
                // GetApiCollectionFromCollection instead of GetOkApiCollection as in the other
                // actions.
                var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Get Log Database dates", ex);

                _logger.LogError(ex,
                    "Uri: '{LogDataBases_ListDates_RequestUri}', {LogDataBases_ListDates_ErrorMessage}",
                    HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        ///     Returns active Log Database
        /// </summary>
        /// <returns></returns>
        [ProducesResponseType(200, Type = typeof(LogDatabase))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("Active")]
        [HttpGet]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Active()
        {
            try
            {
                var activeLogDatabase = _logDatabasesManager.SelectActiveLogDatabase();
                // A null from the manager means no database is currently active, and it maps to
                // 404 instead of an empty 200.
                if (activeLogDatabase == null)
                {
                    var apiCollectionNotFound =
                        ApiCollectionHelper.GetApiCollection(404, $"Not Found. Did not find any active Log Database");
                    return NotFound(apiCollectionNotFound);
                }

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, activeLogDatabase);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Get Active Log Database", ex);

                _logger.LogError(ex,
                    "Uri: '{LogDataBases_Active_RequestUri}', {LogDataBases_Active_ErrorMessage}",
                    HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        ///     Get specific Log Database.
        /// </summary>
        /// <returns></returns>
        [ProducesResponseType(200, Type = typeof(LogDatabase))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}")]
        [ActionName("GetById")]
        [HttpGet]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Get(int id)
        {
            try
            {
                var logDatabase = _logDatabasesManager.GetById(id);


                // An unknown id gets a 404 that echoes the id in its message; exceptions from the
                // manager go to the 500 path below.
                if (logDatabase == null)
                {
                    var apiCollectionNotFound =
                        ApiCollectionHelper.GetApiCollection(404,
                            $"Not Found. The specified Log Database with Id='{id}' does not match with any of the existing Log Databases.");
                    return NotFound(apiCollectionNotFound);
                }

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, logDatabase);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Get Log Database", ex);

                _logger.LogError(ex,
                    "Uri: '{LogDataBases_GetById_RequestUri}', {LogDataBases_GetById_ErrorMessage}",
                    HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        ///     Delete specific Log Database.
        /// </summary>
        /// <returns></returns>
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpDelete]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Delete(int id)
        {
            try
            {
                // The lookup runs first, so an unknown id gets a 404 and Delete is never called.
                var logDatabase = _logDatabasesManager.GetById(id);

                if (logDatabase == null)
                {
                    var apiCollectionNotFound =
                        ApiCollectionHelper.GetApiCollection(404,
                            $"Not Found. The specified Log Database with Id='{id}' does not match with any of the existing Log Databases.");
                    return NotFound(apiCollectionNotFound);
                }

                // A sequential GUID is created for this call and passed to Delete along with the
                // id, the same way Add and Edit pass one to Save.
                var guid = (Guid) SequentialGuid.NewSequentialGuid();

                _logDatabasesManager.Delete(id, guid);

                // The body carries the enum name 'Deleted', not the removed record.
                var apiCollection =
                    ApiCollectionHelper.GetOkApiCollection(HttpContext,
                        ActionStatus.Deleted.ToString());

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Delete Log Database", ex);

                _logger.LogError(ex,
                    "Uri: '{LogDataBases_Delete_RequestUri}', {LogDataBases_Delete_ErrorMessage}",
                    HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        ///     Edit specific Log Database.
        /// </summary>
        /// <returns></returns>
        [ProducesResponseType(200, Type = typeof(LogDatabase))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpPut]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Edit(int id, LogDatabase data)
        {
            try
            {
                // Created before any check, and passed to Save only if validation succeeds.
                var guid = SequentialGuid.NewSequentialGuid();

                // The route id overwrites any id in the body, so the record saved is always the
                // one the URL addresses.
                data.LogDatabaseId = id;

                // The stored record serves both the 404 check and the comparison of its server and
                // database names with the incoming ones.
                var logDatabase = _logDatabasesManager.GetById(id);
                if (logDatabase == null)
                {
                    var apiCollectionNotFound =
                        ApiCollectionHelper.GetApiCollection(404,
                            $"Not Found. The specified Log Database with Id='{id}' does not match with any of the existing Log Databases.");
                    return NotFound(apiCollectionNotFound);
                }

                // If Server Name and Database name are the same as those in the database, no need to check uniqueness
                bool server_database_name_available;
                // Names are compared ignoring case under the current culture. For example, stored
                // 'LogDb' on 'SQL01' against incoming 'logdb' on 'sql01' counts as unchanged and
                // skips the uniqueness query, while a change to either name asks the manager
                // whether the new pair is free.
                if (string.Compare(logDatabase.Database, data.Database, StringComparison.CurrentCultureIgnoreCase) ==
                    0 &&
                    string.Compare(logDatabase.Server, data.Server, StringComparison.CurrentCultureIgnoreCase) == 0)
                    server_database_name_available = true;
                else
                    server_database_name_available =
                        _logDatabasesManager.IsServerAndDatabaseNameAvailable(data.Server, data.Database);

                // Validate model
                var errors = ValidationHelper.ValidateItem(data);

                // The existence check runs even when model validation already failed, and it uses
                // the incoming server and database names.
                if (!VerifyDatabase(data))
                    errors.Add(new Error
                    {
                        Title = "Exists check", Message =
                            $"Log database '{data.Database}' does not exist on SQL Server instance '{data.Server}'"
                    });

                // The duplicate and read-only rules are checked only when model validation and the
                // existence check both passed.
                if (errors.Count == 0)
                {
                    // A taken name pair adds a duplicate error. Below, a read-only request is
                    // refused when EndDate is DateTime.MinValue or later than the local current
                    // time, which marks the active database; for example an EndDate one hour ahead
                    // is refused and one a day past is allowed.
                    if (!server_database_name_available)
                        errors.Add(new Error
                        {
                            Title = "Duplicate check",
                            Message =
                                "Cannot insert duplicate entries! Combination of Database name & SQL Server instance name is already in use"
                        });

                    // Is trying to set Read only... See if more than one...
                    if (data.IsReadOnly)
                        if (data.EndDate == DateTime.MinValue || data.EndDate > DateTime.Now)
                            errors.Add(new Error
                            {
                                Title = "Active database check",
                                Message = "Cannot apply the read-only flag on the active Log Database"
                            });
                }

                // Any collected error ends the request with 400 before anything is written.
                if (errors.Count > 0)
                {
                    var apiCollectionValidationErrors =
                        ApiCollectionHelper.GetApiCollection(400, "Edit Log Database", errors);

                    return BadRequest(apiCollectionValidationErrors);
                }

                // Dates are converted to UTC just before saving. DateTime.ToUniversalTime treats
                // an Unspecified kind as local time, and the read-only check above compared
                // EndDate with local time before this conversion.
                data.StartDate = data.StartDate.ToUniversalTime();
                data.EndDate = data.EndDate.ToUniversalTime();

                // Save returns the stored record; a null result is reported as a 400 saying the
                // server or database does not exist.
                logDatabase = _logDatabasesManager.Save(data, guid);

                if (logDatabase == null)
                {
                    var apiCollectionServerOrDatabase =
                        ApiCollectionHelper.GetApiCollection(400, "Edit Log Database. SQL Server instance and/or Database does not exist");
                    return BadRequest(apiCollectionServerOrDatabase);
                }

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, logDatabase);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Edit Log Database", ex);

                _logger.LogError(ex,
                    "Uri: '{LogDataBases_Edit_RequestUri}', {LogDataBases_Edit_ErrorMessage}",
                    HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        ///     Add Log Database.
        /// </summary>
        /// <returns></returns>
        [ProducesResponseType(201, Type = typeof(LogDatabase))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("")]
        [ActionName("Add")]
        [HttpPost]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Add(LogDatabase data)
        {
            try
            {
                // Set only when the request carries an Archive property that parses as true;
                // below, it decides whether read-only is allowed.
                var isArchive = false;
                // Any id in the body is reset to the type's default before validation and saving.
                data.LogDatabaseId = default;

                // Validate model
                var errors = ValidationHelper.ValidateItem(data);

                // Availability and consistency are checked before the duplicate check, on the
                // availability group replicas when a group exists.
                if (!VerifyDatabase(data))
                    errors.Add(new Error
                    {
                        Title = "Log Database", Message =
                            $"Log database '{data.Database}' does not exist on server '{data.Server}'"
                    });

                // The checks in this block query the databases and run only after model validation
                // and the existence check passed; they refuse a duplicate pair, an archive with no
                // data and a read-only non-archive.
                if (errors.Count == 0)
                {
                    // Add has no stored record to compare with, so every add asks the manager
                    // whether the server and database pair is free.
                    if (!_logDatabasesManager.IsServerAndDatabaseNameAvailable(data.Server, data.Database))
                        errors.Add(new Error
                        {
                            Title = "Log database and server",
                            Message =
                                $"Cannot insert duplicate entries! Combination of '{data.Database}' on '{data.Server}' already in use on another Log Database"
                        });

                    // Check if one exists already of none archive type
                    if (data.DatabaseProperties != null)
                    {
                        // FirstOrDefault over KeyValuePair structs returns a default pair with a
                        // null Key when no 'Archive' key exists, which is why the Key is tested
                        // before the value; the == match is case-sensitive, so 'archive' does not
                        // match.
                        var archive = data.DatabaseProperties.FirstOrDefault(k => k.Key == "Archive");
                        // bool.TryParse accepts 'true' or 'false' in any letter case, so
                        // ('Archive','True') marks an archive, while ('Archive','yes') or
                        // ('Archive','1') leaves isArchive false without adding an error.
                        if (archive.Key != null && bool.TryParse(archive.Value, out var isArchiveValue) &&
                            isArchiveValue)
                        {
                            isArchive = true;

                            // Is Archive. See if data
                            var oldestTimeForLogData = _logDatabasesManager.GetArchiveTime(data);
                            // A StartDate of DateTime.MinValue from GetArchiveTime is read as an
                            // archive with no log data, and such a database is refused.
                            if (oldestTimeForLogData.StartDate == DateTime.MinValue)
                                errors.Add(new Error
                                {
                                    Title = "Archive Log Database", Message = "The database contains no data and should not be added"
                                }); // No data, just return
                        }
                    }

                    // Check if read only
                    if (!isArchive && data.IsReadOnly)
                        errors.Add(new Error
                        {
                            Title = "Read only",
                            Message = "Cannot set read only for active / none archive Log Databases"
                        });
                }


                if (errors.Count > 0)
                {
                    var apiCollectionValidationErrors = ApiCollectionHelper.GetApiCollection(400, "Add Log Database", errors);

                    return BadRequest(apiCollectionValidationErrors);
                }

                // As in Edit, dates are stored in UTC, and values of Unspecified kind are treated
                // as local time by ToUniversalTime.
                data.StartDate = data.StartDate.ToUniversalTime();
                data.EndDate = data.EndDate.ToUniversalTime();

                // The GUID is created only after validation passed, and it is passed to Save with
                // the record.
                var guid = (Guid) SequentialGuid.NewSequentialGuid();

                // Save
                var logDatabase = _logDatabasesManager.Save(data, guid);

                // A null from Save maps to a 400 that names a missing server or database, even
                // though validation already passed.
                if (logDatabase == null)
                {
                    var apiCollectionServerOrDatabase =
                        ApiCollectionHelper.GetApiCollection(400,
                                                                       "Add Log Database. Server or Database does not exist");
                    return BadRequest(apiCollectionServerOrDatabase);
                }

                var apiCollection =
                    ApiCollectionHelper.GetOkApiCollection(HttpContext, logDatabase);

                // Responds 201 with the collection's Href as the location; the ! operator has no
                // effect at run time and does not guard against a null Href.
                return Created(
                    apiCollection.Collection
                        .Href! /* href attribute */, apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Add Log Database", ex);

                _logger.LogError(ex,
                    "Uri: '{LogDataBases_Add_RequestUri}', {LogDataBases_Add_ErrorMessage}",
                    HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Returns true only when the database is both available and consistent, either on its own
        /// server or, when an availability group is found, on every replica checked before the loop
        /// stops.
        /// </summary>
        private bool VerifyDatabase(LogDatabase logDatabase)
        {
            var logDatabaseAvailable = false;
            var logDatabaseConsistent = false;

            // Check if AlwaysOn is enabled...
            var sqlManager = new MicrosoftSqlServerManager(_connectionString);
            // A non-null availability group switches to checking each replica in turn, using the
            // replica's ServerName with the requested database name.
            var availabilityGroup = sqlManager.GetAvailabilityGroup();
            if (availabilityGroup != null)
                // Multiple SQL Server instances, AlwaysOn based
                foreach (var replica in availabilityGroup.Replicas)
                {
                    // Each probe is a new LogDatabase holding only Server and Database, so the
                    // other fields of the request play no part in replica checks.
                    logDatabaseAvailable =
                        _logDatabasesManager.IsAvailable(new LogDatabase
                            {Server = replica.ServerName, Database = logDatabase.Database});

                    if (logDatabaseAvailable)
                        logDatabaseConsistent =
                            _logDatabasesManager.IsConsistent(new LogDatabase
                                {Server = replica.ServerName, Database = logDatabase.Database});

                    // The loop stops at the first replica that is unavailable or inconsistent; for
                    // example, replica A passing and replica B unavailable ends with available
                    // false and returns false. If the group lists no replicas, both flags stay
                    // false and the method returns false.
                    if (!logDatabaseAvailable)
                        break;

                    if (!logDatabaseConsistent)
                        break;
                }
            else
            {
                // Without a group, the request's own server and database are checked, and
                // consistency is asked only once availability is true.
                logDatabaseAvailable = _logDatabasesManager.IsAvailable(logDatabase);

                if (logDatabaseAvailable)
                    logDatabaseConsistent = _logDatabasesManager.IsConsistent(logDatabase);
            }

            return logDatabaseAvailable && logDatabaseConsistent;
        }

        /// <summary>
        ///     Is Log Database available according to Naming Convention, contains SQL Server property tables and has data.
        ///     Id = Log Database Id
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}/IsAvailable")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> IsAvailable(int id)
        {
            // This action and the two report actions below have no try/catch, so an exception from
            // the manager is not turned into a 500 ApiCollection here.
            var logDatabase = _logDatabasesManager.GetById(id);

            if (logDatabase == null)
            {
                var apiCollectionNotFound =
                    ApiCollectionHelper.GetApiCollection(404,
                        $"Not Found. The specified Log Database with Id='{id}' does not match with any of the existing Log Databases.");
                return NotFound(apiCollectionNotFound);
            }

            // The boolean goes back inside the collection, and false is still a 200.
            var available = _logDatabasesManager.IsAvailable(logDatabase);

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, available);

            return Ok(apiCollection);
        }

        /// <summary>
        ///     Get additional information about databaseProperties of LogDatabase.
        ///     Updates Log Database to get most recent properties.
        ///     Id = Log Database Id
        /// </summary>
        /// <returns></returns>
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}/DatabaseProperties")]
        [HttpGet]
        [ActionName("DatabaseProperties")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> GetDatabaseProperties(int id)
        {
            try
            {
                var logDatabase = _logDatabasesManager.GetById(id);

                if (logDatabase == null)
                {
                    var apiCollectionNotFound =
                        ApiCollectionHelper.GetApiCollection(404,
                            $"Not Found. The specified Log Database with Id='{id}' does not match with any of the existing Log Databases.");
                    return NotFound(apiCollectionNotFound);
                }

                // Properties are read fresh from the manager and replace whatever the stored
                // record held before it is returned; nothing here saves them back.
                logDatabase.DatabaseProperties = _logDatabasesManager.GetPropertiesForLogDatabase(logDatabase);

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, logDatabase);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Get Database Properties", ex);

                _logger.LogError(ex,
                    "Uri: '{LogDataBases_DatabaseProperties_RequestUri}', {LogDataBases_DatabaseProperties_ErrorMessage}",
                    HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        ///     Get a report about the Log Database, data present, log sizes etc.
        ///     Id = Log Database Id
        /// </summary>
        /// <returns></returns>
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}/Report")]
        [HttpGet]
        [ActionName("Report")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Report(int id)
        {
            var logDatabase = _logDatabasesManager.GetById(id);

            if (logDatabase == null)
            {
                var apiCollectionNotFound =
                    ApiCollectionHelper.GetApiCollection(404,
                        $"Not Found. The specified Log Database with Id='{id}' does not match with any of the existing Log Databases.");
                return NotFound(apiCollectionNotFound);
            }

            // The report object from the manager is wrapped unchanged in a 200 collection.
            var report = _logDatabasesManager.LogDatabaseReport(logDatabase);

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, report);

            return Ok(apiCollection);
        }

        /// <summary>
        ///     Get a report about the Log Database, data present, log sizes etc.
        ///     Id = Log Database Id
        /// </summary>
        /// <returns></returns>
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}/Report/Server")]
        [HttpGet]
        [ActionName("Report_Server")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Report_Server(int id)
        {
            var logDatabase = _logDatabasesManager.GetById(id);

            if (logDatabase == null)
            {
                var apiCollectionNotFound =
                    ApiCollectionHelper.GetApiCollection(404,
                        $"Not Found. The specified Log Database with Id='{id}' does not match with any of the existing Log Databases.");
                return NotFound(apiCollectionNotFound);
            }

            // Same lookup and 404 as Report, but here the manager builds the server-level report.
            var report = _logDatabasesManager.LogDatabaseReport_Server(logDatabase);

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext,report);

            return Ok(apiCollection);
        }

        /// <summary>
        /// Shared by SetReadOnly and UnsetReadOnly: it applies the flag to every log database whose
        /// EndDate is set and already past in UTC, leaves the others untouched, and answers 200
        /// with true.
        /// </summary>
        private ActionResult<ApiCollection> SetReadOnly(bool readOnly)
        {
            try
            {
                // All saves in this call share one random GUID, instead of the sequential GUIDs
                // the other actions create per request.
                var newGuid = Guid.NewGuid();

                // Get Logdatabases
                var logDatabases = _logDatabasesManager.GetAll();

                try
                {
                    // An EndDate of DateTime.MinValue counts as open-ended and is skipped; an
                    // EndDate an hour before the current UTC time is updated, and one an hour
                    // after is skipped. This compares against UTC, while Edit compares against
                    // local time.
                    foreach (var logDatabase in logDatabases)
                        if (logDatabase.EndDate != DateTime.MinValue && logDatabase.EndDate <= DateTime.UtcNow)
                        {
                            // Archive and not active
                            logDatabase.IsReadOnly = readOnly;

                            // Each matching record is saved on its own, and the result of Save is
                            // not checked; a throw leaves the remaining databases unprocessed.
                            _logDatabasesManager.Save(logDatabase, newGuid);
                        }
                }
                finally
                {
                    // InvalidateCache runs in finally, so the manager's cache is cleared even when
                    // a save throws partway, before the exception reaches the outer catch.
                    _logDatabasesManager.InvalidateCache();
                }

                // Returns true even when no database matched the end-date rule.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, true);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Unable to set database readonly state", ex);

                _logger.LogError(ex,
                    "Uri: '{LogDataBases_SetReadOnly_RequestUri}', {LogDataBases_SetReadOnly_ErrorMessage}",
                    HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        ///     Set read only on all none active Log Databases. Those are archive Log Databases.
        /// </summary>
        /// <returns></returns>
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [HttpPut]
        [Authorize(Policy = "Administrator")]
        [ActionName("SetReadOnly")]
        [Route("SetReadOnly")]
        public ActionResult<ApiCollection> SetReadOnly() => SetReadOnly(true);

        /// <summary>
        ///     Unset read only on all none active Log Databases.
        /// </summary>
        /// <returns></returns>
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [HttpPut]
        [Authorize(Policy = "Administrator")]
        [ActionName("UnsetReadOnly")]
        [Route("UnsetReadOnly")]
        public ActionResult<ApiCollection> UnsetReadOnly()
        {
            // Takes the same path as SetReadOnly, but clears the flag on the databases whose end
            // date has passed.
            return SetReadOnly(false);
        }
    }
}
