/*
 * Reads the integration server's management database and turns its rows into models for
 * applications, send and receive ports, port groups, pipelines, orchestrations, hosts, adapters,
 * assemblies and services, plus status-bearing Resource entries. Every query text comes from an
 * embedded .sql resource. Its database placeholder is filled by
 * BaseHelper.ReplaceMgmtDbPlaceholder with the initial catalog of the configured connection
 * string, and it runs on a fresh connection opened for that one call. Rows are dropped when a
 * regex filter from the settings matches their name. Resource output also drops rows whose
 * application id is missing from the application dictionary shared at construction. The server
 * version, the group information and the built orchestration resources are kept in Cache so that
 * repeated polls reuse them. Audit entries go to a separate agent database only when the settings
 * enable it.
 */
using Microsoft.Data.SqlClient;
using Gallerel.Libraries.Api.Extensions;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Common.Assemblies;
using Gallerel.Libraries.Common.Sql;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Diagnostics;
using Gallerel.Libraries.Service.Loggers;
using Gallerel.MonitoringAgent.BizTalk.Connectors.Interfaces;
using Gallerel.MonitoringAgent.BizTalk.DAL;
using Gallerel.MonitoringAgent.BizTalk.Helpers;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.Database;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Gallerel.MonitoringAgent.BizTalk.Connectors
{
    /// <summary>
    /// Acts as the database-backed IBizTalkConnector and logs through the Log4NetLogger base under
    /// the name "SqlConnector". It keeps no per-call state apart from the settings and the
    /// application dictionary, so every public query method opens and closes its own connection.
    /// </summary>
    public class SqlConnector : Log4NetLogger, IBizTalkConnector
    {
        /// <summary>
        /// The assembly that carries the embedded .sql resources. Some methods call
        /// Assembly.GetAssembly(typeof(SqlConnector)) again instead of using this field, but both
        /// give the same assembly.
        /// </summary>
        static readonly Assembly _currentAssembly = Assembly.GetAssembly(typeof(SqlConnector));
        /// <summary>
        /// A new random key each time the process starts. Being static, it is shared by all
        /// instances, and it cannot collide with the fixed string keys "bizTalkVersion" and
        /// "groupInformation" used elsewhere in this class.
        /// </summary>
        static readonly string _orchestrationResourcesCacheKey = Guid.NewGuid().ToString();
        /// <summary>
        /// A static lock, so that concurrent callers on any instance rebuild the orchestration
        /// resources one at a time.
        /// </summary>
        static readonly object _orchestrationResourcesLock = new object();

        /// <summary>
        /// The caller's dictionary of known applications, keyed by application id.
        /// Resource-producing methods skip any row whose application id is absent here or maps to
        /// null. The reference is stored rather than copied, so entries the owner adds or removes
        /// later are seen on the next call.
        /// </summary>
        readonly Dictionary<int, Application> _applications;

        /// <summary>
        /// A typed view of the same settings object given to the base logger. It supplies the
        /// connection strings, the filters, the debug flags and the command timeout.
        /// </summary>
        readonly ExtendedServiceSettings _settings;

        /// <summary>
        /// Both parameters are passed by ref to match the base constructor's signature. Only the
        /// references are kept: reassigning the caller's variables after construction does not
        /// affect this instance, but changing the objects they point to does.
        /// </summary>
        public SqlConnector(ref Libraries.Service.Contracts.IServiceSettings settings,
            ref Dictionary<int, Application> applications) : base(ref settings, "SqlConnector")
        {
            // The settings must actually be an ExtendedServiceSettings, because a direct cast of
            // any other implementation throws InvalidCastException at construction.
            _settings = (ExtendedServiceSettings)settings;
            _applications = applications;
        }

        /// <summary>
        /// Column names that a query may return to describe the host that handles a port.
        /// GetHandlerHostOrdinals matches them case-insensitively, so queries that lack them still
        /// work and simply report no host.
        /// </summary>
        private const string HandlerHostNameColumn = "HostName";
        private const string HandlerHostInstanceCountColumn = "HostInstanceCount";

        /// <summary>
        /// Drops the message unless the process-wide DebugFlag.DebugMode is on, so the timing and
        /// count messages throughout this class cost nothing in normal operation.
        /// </summary>
        protected void LogDebug(string msg)
        {
            if (DebugFlag.DebugMode)
            {
                Log(msg, LogLevel.Debug, null);
            }
        }

        /// <summary>
        /// Retreives the BizTalk version by querying the Management Database.
        /// If it fails, it will return '0.0.0.0' after 30 seconds.
        /// </summary>
        /// <returns>The current BizTalk version.</returns>
        public Version BizTalkVersion()
        {
            // A fixed key, so every instance and call shares one cached version value.
            var bizTalkVersionCacheKey = "bizTalkVersion";

            var cache = new Cache();

            var result = (Version)cache.Get(bizTalkVersionCacheKey);

            if (result is null)
            {
                try
                {
                    // A null result here means the query returned no rows, as opposed to failing.
                    result = SelectVersionFromBizTalkDatabase();

                    if (result is null)
                    {
                        result = new Version(0, 0, 0, 0);
                        cache.Add(bizTalkVersionCacheKey, result, Libraries.Api.Extensions.CachePriority.Default, 30); // Retry after 30 secs
                    }
                    else
                    {
                        cache.Add(bizTalkVersionCacheKey, result, Libraries.Api.Extensions.CachePriority.Default, 3600); // 1h
                    }
                }
                catch (Exception ex)
                {
                    // The failure result is not cached, so the next call queries the database
                    // again at once.
                    LogError("Failed to get BizTalk version! Using the default '0.0.0.0'", ex);

                    result = new Version(0, 0, 0, 0);
                }
            }

            return result;
        }

        /// <summary>
        /// Runs the version query and builds a Version from its first four integer columns. It
        /// returns null when no row comes back and lets connection or query exceptions propagate to
        /// BizTalkVersion.
        /// </summary>
        internal Version SelectVersionFromBizTalkDatabase()
        {
            Version version = null;

            var sql = EmbeddedResources.GetString("Gallerel.MonitoringAgent.BizTalk.SQL.GetBizTalkDBVersion.sql", _currentAssembly);

            using (var connection = new SqlConnection(_settings.ConnectionString))
            {
                connection.Open();

                // The builder is only used to pull the database name out of the connection string
                // for the placeholder substitution below.
                var builder = new SqlConnectionStringBuilder
                {
                    ConnectionString = _settings.ConnectionString,
                    ConnectTimeout = 5
                };
                using (var command = new SqlCommand(BaseHelper.ReplaceMgmtDbPlaceholder(sql, builder.InitialCatalog), connection))
                    // returns version of BizTalk in format: xxxx.yy.zzzz.xxx (3.10.0.0)
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            // Will only read one row!
                            while (reader.Read())
                            {
                                // All four columns must be non-null integers. If several rows come
                                // back, each one overwrites version, so the last row read is what
                                // is returned.
                                version = new Version(reader.GetInt32(0), reader.GetInt32(1), reader.GetInt32(2), reader.GetInt32(3));
                            }
                        }
                    }
            }
            return version;
        }

        /// <summary>
        /// This method returns all applications in the BizTalk Management Database.
        /// It includes the BizTalk Group as one of the applications, named in the same way as the group.
        /// </summary>
        /// <returns>A list of BizTalk Application objects.</returns>
        public List<BizTalkApplication> SelectAllApplications()
        {
            // The group is read first because its data becomes the extra application appended
            // below. SelectGroupInformation serves it from cache for most calls.
            var bizTalkGroup = SelectGroupInformation();

            var applications = ReadApplicationsFromDatabase();
            // The group entry is appended after filtering, so application filters can never remove
            // it, and it is always the last item in the list.
            AddBizTalkGroupApplication(applications, bizTalkGroup);
            return applications;
        }

        /// <summary>
        /// Reads every application row and keeps those that IsApplicationFiltered lets through. It
        /// returns an empty list when the query yields no rows.
        /// </summary>
        List<BizTalkApplication> ReadApplicationsFromDatabase()
        {
            var applications = new List<BizTalkApplication>();
            var builder = new SqlConnectionStringBuilder
            {
                ConnectionString = _settings.ConnectionString,
            };

            var stopWatch = Stopwatch.StartNew();

            using (var connection = new SqlConnection(_settings.ConnectionString))
            {
                connection.Open();

                var sql = EmbeddedResources.GetString("Gallerel.MonitoringAgent.BizTalk.SQL.SelectApplications.sql", Assembly.GetAssembly(typeof(SqlConnector)));

                using (var command = new SqlCommand(BaseHelper.ReplaceMgmtDbPlaceholder(sql, builder.InitialCatalog), connection))
                using (var reader = command.ExecuteReader())
                {
                    LogDebug($"Start fetching Applications time to connect {stopWatch.Elapsed.TotalMilliseconds} ms");

                    ProcessApplicationResults(reader, applications);
                }
                LogDebug($"Fetching Applications ended {stopWatch.Elapsed.TotalMilliseconds} ms");
            }
            return applications;
        }

        /// <summary>
        /// Stops early on an empty result and otherwise reads each row in turn. The name in column
        /// 1 is tested against the filters before the full object is built, so excluded rows are
        /// never mapped.
        /// </summary>
        void ProcessApplicationResults(SqlDataReader reader, List<BizTalkApplication> applications)
        {
            if (!reader.HasRows)
            {
                LogDebug("No Applications found");
                return;
            }

            while (reader.Read())
            {
                var name = reader.GetString(1);
                if (IsApplicationFiltered(name))
                    continue;

                var application = CreateBizTalkApplication(reader);
                applications.Add(application);
            }
        }

        /// <summary>
        /// Column map: 0 is the id, 1 the name, 2 an optional description, and 3 a bit that marks
        /// the default application. Columns 0, 1 and 3 must be non-null.
        /// </summary>
        static BizTalkApplication CreateBizTalkApplication(SqlDataReader reader)
        {
            var application = new BizTalkApplication
            {
                ApplicationId = reader.GetInt32(0),
                Name = reader.GetString(1),
                Description = reader.GetNullOrString(2)
            };

            // The default flag changes only the description text. Here it prepends a marker
            // instead of being stored as a separate value.
            if (reader.GetBoolean(3))
            {
                SetDefaultApplicationDescription(application);
            }

            return application;
        }

        /// <summary>
        /// With a null or empty description the marker stands alone. With "Orders", for example,
        /// the result is the marker, a space, then "Orders".
        /// </summary>
        static void SetDefaultApplicationDescription(BizTalkApplication application)
        {
            application.Description = string.IsNullOrEmpty(application.Description)
                ? "[This Application is configured as the default Application]"
                : "[This Application is configured as the default Application] " + application.Description;
        }

        /// <summary>
        /// Adds a pseudo-application for the whole group, using int.MaxValue as its fixed id and
        /// the group's FullName as its name. Callers that key applications by id, such as
        /// GetApplications, rely on this id being different from every id read from the database.
        /// </summary>
        static void AddBizTalkGroupApplication(List<BizTalkApplication> applications, BizTalkGroup bizTalkGroup)
        {
            applications.Add(new BizTalkApplication
            {
                ApplicationId = int.MaxValue,
                Name = bizTalkGroup.FullName,
                Description = "The BizTalk group is a unit of organization that usually represents an enterprise, department, hub, or other business unit that requires a contained BizTalk Server implementation. The BizTalk group has a one-to-one relationship with a BizTalk Server Management database (known as the BizTalk Server Configuration database in BizTalk Server)."
            });
        }

        /// <summary>
        /// Turns each application, including the group pseudo-application, into a Resource in the
        /// application category. The description gains a marker line when the IsDefault property is
        /// set. The filtering has already been done inside SelectAllApplications.
        /// </summary>
        public List<Resource> GetApplicationResources()
        {
            var result = new List<Resource>();

            foreach (var application in SelectAllApplications()) // Filtering is already made
            {
                var resource = new Resource
                {
                    ApplicationId = application.ApplicationId,
                    Name = application.Name,
                    CategoryId = BizTalkCategories.Application,
                    Description = (application.IsDefault ? "[This Application is configured as the default BizTalk Application]\r\n" : string.Empty) + application.Description
                };

                result.Add(resource);
            }

            return result;
        }

        /// <summary>
        /// Returns applications from database.
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, Application> GetApplications()
        {
            var result = new Dictionary<int, Application>();

            foreach (var application in SelectAllApplications()) // Filtering is already made
            {
                var resource = new Application
                {
                    ApplicationId = application.ApplicationId,
                    Name = application.Name,
                    Description = application.Description
                };

                // When IsDefault is set, a null description becomes the marker alone, while an
                // existing one gets the marker and a line break in front of it.
                if (application.IsDefault)
                {
                    if (resource.Description is null)
                        resource.Description = "[This Application is configured as default Application]";
                    else
                        resource.Description = "[This Application is configured as the default BizTalk Application]\r\n" + resource.Description;
                }

                // Dictionary.Add throws ArgumentException on a repeated key, so application ids
                // must be unique, and no real id may equal int.MaxValue, which the group entry
                // uses.
                result.Add(resource.ApplicationId, resource);
            }

            return result;
        }

        /// <summary>Returns assemblies from BizTalk database</summary>
        /// <param name="sqlQuery">SQL Query with the following inparameters: @applicationId and @includeGac</param>
        /// <param name="servers">List of BizTalk Servers</param>
        /// <returns>List of BizTalk Assemblies</returns>
        public List<BizTalkAssembly> GetAssembliesFromBizTalkDB(string sqlQuery, List<Server> servers)
        {
            LogDebug("GetAssembliesFromBizTalkDB");

            var builder = new SqlConnectionStringBuilder
            {
                ConnectionString = _settings.ConnectionString
            };
            var initialCatalog = builder.InitialCatalog;

            var assemblies = new List<BizTalkAssembly>();

            using (var connection = new SqlConnection(_settings.ConnectionString))
            {
                connection.Open();

                using (var command = new SqlCommand(BaseHelper.ReplaceMgmtDbPlaceholder(sqlQuery, initialCatalog), connection))
                using (var reader = command.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            var application = new BizTalkAssembly
                            {
                                Id = reader.GetInt32(0),
                                Name = reader.GetString(1),
                                Version = reader.GetString(2),
                                Culture = reader.GetString(3),
                                PublicKeyToken = reader.GetString(4),
                                FullName = reader.GetString(5),
                                VersionMajor = reader.GetInt32(6),
                                VersionMinor = reader.GetInt32(7),
                                VersionBuild = reader.GetInt32(8),
                                VersionRevision = reader.GetInt32(9),
                                DateModified = reader.GetDateTime(10),
                                ModifiedBy = reader.GetString(11),
                                Type = reader.GetString(12),
                                Description = reader.GetString(13),
                                StrongName = reader.GetByte(14),
                                SystemAssembly = reader.GetInt32(15),
                                ApplicationId = reader.GetInt32(16),
                                AssemblyLocations = AssemblyLocationTypes.InGac,
                                AssemblyState = AssemblyLocationTypes.InGac,
                                Status = AssemblyStatus.OK,
                                Servers = servers
                            };

                            if (IsAssemblyFiltered(application.Name) is false)
                                assemblies.Add(application);
                        }

                        LogDebug($"GetAssembliesFromBizTalkDB - Found {assemblies.Count} assemblies in the '{initialCatalog}' database");
                    }
                    else
                    {
                        // An empty result is logged at error level, unlike the other queries here,
                        // and an empty list is returned.
                        LogError("No Assemblies found");
                    }

                    reader.Close();
                }
            }

            return assemblies;
        }
                        
        /// <summary>
        /// Returns true when any enabled assembly filter with a non-empty pattern matches the name.
        /// Matching is unanchored, so "Test" excludes "MyTestLib" as well as "TestLib". A null or
        /// empty name, or no filter list, means the assembly is kept.
        /// </summary>
        public bool IsAssemblyFiltered(string name)
        {
            if (String.IsNullOrEmpty(name))
                return false;

            if (_settings?.HealthCheckConfiguration?.Assemblies?.AssemblyFilters is null)
                return false;

            try
            {
                return _settings.HealthCheckConfiguration.Assemblies.AssemblyFilters.Any(f =>
                    f.Enabled &&
                    !String.IsNullOrEmpty(f.Filter) &&
                    Regex.IsMatch(name, f.Filter, RegexOptions.None, TimeSpan.FromMilliseconds(100)));
            }
            catch (RegexMatchTimeoutException ex)
            {
                LogWarning($"Regex timeout while filtering assembly '{name}': {ex.Message}");
                return false;
            }
            catch (ArgumentException ex)
            {
                LogError($"Invalid regex pattern in assembly filter: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Applies the same rules as IsAssemblyFiltered to the settings' ApplicationFilters. For
        /// example, an enabled filter "^Test" excludes "TestApp" but keeps "MyTestApp". Errors keep
        /// the application.
        /// </summary>
        bool IsApplicationFiltered(string name)
        {
            if (String.IsNullOrEmpty(name))
                return false;

            if (_settings?.ApplicationFilters is null)
                return false;

            try
            {
                return _settings.ApplicationFilters.Any(f =>
                    f.Enabled &&
                    !String.IsNullOrEmpty(f.Filter) &&
                    Regex.IsMatch(name, f.Filter, RegexOptions.None, TimeSpan.FromMilliseconds(100)));
            }
            catch (RegexMatchTimeoutException ex)
            {
                LogWarning($"Regex timeout while filtering application '{name}': {ex.Message}");
                return false;
            }
            catch (ArgumentException ex)
            {
                LogError($"Invalid regex pattern in application filter: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Applies the same rules to ResourceFilters. This one filter list is used for every kind
        /// of item read here: send ports, receive locations, receive ports, pipelines, port groups,
        /// hosts and orchestrations.
        /// </summary>
        bool IsResourceFiltered(string name)
        {
            if (String.IsNullOrEmpty(name))
                return false;

            if (_settings?.ResourceFilters is null)
                return false;

            try
            {
                return _settings.ResourceFilters.Any(f =>
                    f.Enabled &&
                    !String.IsNullOrEmpty(f.Filter) &&
                    Regex.IsMatch(name, f.Filter, RegexOptions.None, TimeSpan.FromMilliseconds(100)));
            }
            catch (RegexMatchTimeoutException ex)
            {
                LogWarning($"Regex timeout while filtering resource '{name}': {ex.Message}");
                return false;
            }
            catch (ArgumentException ex)
            {
                LogError($"Invalid regex pattern in resource filter: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Selects a single send port by name.
        /// </summary>
        /// <param name="name">The name of the send port, case ignored.</param>
        /// <returns>The send port or null if it does not exist.</returns>
        public BizTalkSendPort SelectSendPort(string name)
        {
            var sql = EmbeddedResources.GetString("Gallerel.MonitoringAgent.BizTalk.SQL.SelectSendPorts.sql", Assembly.GetAssembly(typeof(SqlConnector)));
            var ports = SelectAllSendPorts(sql);
            return ports.FirstOrDefault(sp => string.Equals(sp.Name, name, StringComparison.OrdinalIgnoreCase));
        }
        
        /// <summary>Updates all Statuses for SendPorts and SendPort Groups.</summary>
        public List<BizTalkSendPort> SelectSendPorts(bool isTwoWay, bool includeGUID = false)
        {
            var sql = EmbeddedResources.GetString("Gallerel.MonitoringAgent.BizTalk.SQL.SelectSendPorts_TwoWay.sql", Assembly.GetAssembly(typeof(SqlConnector)));
            return GetSendPortsByCustomSQL(
                string.Format(sql, includeGUID ? " , SP.[uidGUID]" : string.Empty, isTwoWay ? 1 : 0), includeGUID);
        }

        /// <summary>
        /// Selects send ports using a custom SQL statement.
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public List<BizTalkSendPort> SelectAllSendPorts(string sql)
        {
            return GetSendPortsByCustomSQL(sql, includeGUID: false);
        }

        List<BizTalkSendPort> GetSendPortsByCustomSQL(string sql, bool includeGUID = false)
        {
            return GetSendPortsByCustomSQL(sql, null, includeGUID);
        }

        /// <summary>
        /// The shared reader for every send-port query. It optionally adds parameters, resolves the
        /// optional host columns once, and maps each row that passes the resource filter. Columns 0
        /// to 10 must follow the order mapped below, and the GUID is expected at ordinal 11 when it
        /// is requested.
        /// </summary>
        private List<BizTalkSendPort> GetSendPortsByCustomSQL(string sql, SqlParameter[] parameters, bool includeGUID = false)
        {
            var result = new List<BizTalkSendPort>();

            var stopWatch = new Stopwatch();
            stopWatch.Start();

            using (var connection = new SqlConnection(_settings.ConnectionString))
            {
                connection.Open();

                var builder = new SqlConnectionStringBuilder
                {
                    ConnectionString = _settings.ConnectionString
                };

                using (var command = new SqlCommand(BaseHelper.ReplaceMgmtDbPlaceholder(sql, builder.InitialCatalog), connection))
                {
                    // Add parameters if they exist
                    if (parameters is not null && parameters.Length > 0)
                    {
                        // Parameters are attached as given. Null or empty arrays are skipped, so
                        // plain queries go through the same path.
                        command.Parameters.AddRange(parameters);
                    }

                    var reader = command.ExecuteReader();

                    // Detect whether the query returns HostName/HostInstanceCount columns.
                    // These may be aliased (e.g. HostInstance h with H.Name AS HostName).
                    var (hostNameOrdinal, hostInstanceCountOrdinal) = GetHandlerHostOrdinals(reader);

                    LogDebug($"Start fetching Send Ports time to connect {stopWatch.Elapsed.TotalMilliseconds} ms");

                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            // The name in column 0 is filtered before the rest of the row is
                            // mapped.
                            var name = reader.GetString(0);
                            if (IsResourceFiltered(name))
                                continue;
                                                        
                            // Columns 2, 3, 4, 5, 7 and 8 use non-null getters. Only the
                            // description, the address and the two service-window times may be
                            // NULL.
                            var bizTalkSendPort = new BizTalkSendPort
                            {
                                Name = name,
                                Description = reader.GetNullOrString(1),
                                PortStatus = reader.GetInt32(2),
                                TrackingValue = reader.GetInt32(3),
                                ApplicationId = reader.GetInt32(4),
                                IsTwoWay = reader.GetBoolean(5),
                                Address = reader.GetNullOrString(6),
                                LastModifiedDateTime = reader.GetDateTime(7),
                                EnableServiceWindow = reader.GetBoolean(8),
                                ServiceWindowStartTime = reader.GetNullableDateTime(9),
                                ServiceWindowStopTime = reader.GetNullableDateTime(10)
                            };

                            if (includeGUID)
                            {
                                // Reading ordinal 11 requires the inserted GUID column to come
                                // right after the eleven fixed columns. That holds for
                                // SelectSendPorts, where " , SP.[uidGUID]" fills {0}.
                                bizTalkSendPort.Id = (Guid)reader.GetSqlGuid(11);
                            }

                            (bizTalkSendPort.HandlerHostName, bizTalkSendPort.HandlerHostInstanceCount) = ReadHandlerHost(reader, (hostNameOrdinal, hostInstanceCountOrdinal));

                            result.Add(bizTalkSendPort);
                        }
                    }
                    else
                    {
                        LogDebug("No Send Ports found");
                    }

                    reader.Close();
                }

                LogDebug($"Fetching Send Ports ended {stopWatch.Elapsed.TotalMilliseconds} ms");
                stopWatch.Stop();
            }

            return result;
        }

        /// <summary>
        /// Resolves the ordinals of the optional <c>HostName</c> and <c>HostInstanceCount</c>
        /// columns of a send port query result. Column matching is case-insensitive so
        /// aliased columns (e.g. <c>H.Name AS HostName</c>) are detected as well.
        /// </summary>
        /// <param name="reader">An open data reader over the query result.</param>
        /// <returns>A tuple of column ordinals; -1 indicates the column is not present.</returns>
        private static (int HostNameOrdinal, int HostInstanceCountOrdinal) GetHandlerHostOrdinals(SqlDataReader reader)
        {
            int hostNameOrdinal = -1;
            int hostInstanceCountOrdinal = -1;

            for (int i = 0; i < reader.FieldCount; i++)
            {
                var columnName = reader.GetName(i);

                if (string.Equals(columnName, HandlerHostNameColumn, StringComparison.OrdinalIgnoreCase))
                    hostNameOrdinal = i;
                else if (string.Equals(columnName, HandlerHostInstanceCountColumn, StringComparison.OrdinalIgnoreCase))
                    hostInstanceCountOrdinal = i;
            }

            return (hostNameOrdinal, hostInstanceCountOrdinal);
        }

        /// <summary>
        /// Reads the host name and host instance count from the current row using the
        /// pre-resolved column ordinals. Returns (null, 0) when the columns are absent
        /// or the host value is NULL (no host instance associated with the port).
        /// </summary>
        private static (string HostName, int HostInstanceCount) ReadHandlerHost(SqlDataReader reader, (int HostNameOrdinal, int HostInstanceCountOrdinal) ordinals)
        {
            // Both columns must exist, and the host name must be non-null. For example, ordinals
            // (4, -1) give (null, 0), while a row with host "H1" and a NULL count gives ("H1", 0).
            if (ordinals.HostNameOrdinal < 0 || ordinals.HostInstanceCountOrdinal < 0 || reader.IsDBNull(ordinals.HostNameOrdinal))
                return (null, 0);

            return (
                reader.GetString(ordinals.HostNameOrdinal),
                reader.IsDBNull(ordinals.HostInstanceCountOrdinal) ? 0 : reader.GetInt32(ordinals.HostInstanceCountOrdinal));
        }

        /// <summary>Updates all Statuses for AdapterAndPortStatus.</summary>
        /// <param name="hostId">BizTalk Host Id.</param>
        public List<BizTalkAdapter> SelectAllAdaptersByHostId(int hostId)
        {
            var result = new List<BizTalkAdapter>();

            var stopWatch = new Stopwatch();
            stopWatch.Start();
            using (var connection = new SqlConnection(_settings.ConnectionString))
            {
                connection.Open();

                var builder = new SqlConnectionStringBuilder
                {
                    ConnectionString = _settings.ConnectionString
                };

                var sql = "SelectAdaptersByHostId";

                using (var command = new SqlCommand(BaseHelper.ReplaceMgmtDbPlaceholder(EmbeddedResources.GetString($"Gallerel.MonitoringAgent.BizTalk.SQL.{sql}.sql", _currentAssembly),
                    builder.InitialCatalog), connection))
                {
                    // The host id is sent as a typed int parameter rather than placed into the SQL
                    // text.
                    var paraHostId = new SqlParameter("@hostId", hostId)
                    {
                        SqlDbType = SqlDbType.Int
                    };

                    command.Parameters.Add(paraHostId);

                    var reader = command.ExecuteReader();

                    LogDebug($"Start fetching Adapters time to connect {stopWatch.Elapsed.TotalMilliseconds} ms");

                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            var name = reader.GetString(1);

                            var bizTalkAdapter = new BizTalkAdapter
                            {
                                AdapterId = reader.GetInt32(0),
                                Name = name,
                                Description = reader.GetNullOrString(2),
                                Direction = reader.GetInt32(3),
                                HostId = reader.GetInt32(4)
                            };

                            result.Add(bizTalkAdapter);
                        }
                    }
                    else
                    {
                        LogDebug("No Adapters found");
                    }

                    reader.Close();
                }

                LogDebug($"Fetching Adapters ended {stopWatch.Elapsed.TotalMilliseconds} ms");
                stopWatch.Stop();
            }

            return result;
        }

        /// <summary>
        /// Reads send ports along with their adapter and host ids, choosing the query text by the
        /// server version. The name filter is applied, but the application check is not.
        /// </summary>
        public List<BizTalkSendPort> SelectAllSendPortsWithHostId()
        {
            var result = new List<BizTalkSendPort>();

            var stopWatch = new Stopwatch();
            stopWatch.Start();
            using (var connection = new SqlConnection(_settings.ConnectionString))
            {
                connection.Open();

                var builder = new SqlConnectionStringBuilder
                {
                    ConnectionString = _settings.ConnectionString
                };

                var sql = "SelectSendPortsWithHostId";

                if (BizTalkVersion() < new Version(3, 10, 229, 0))
                {
                    sql = "SelectSendPortsWithHostIdPre2013";
                }

                using (var command = new SqlCommand(BaseHelper.ReplaceMgmtDbPlaceholder(EmbeddedResources.GetString($"Gallerel.MonitoringAgent.BizTalk.SQL.{sql}.sql", Assembly.GetAssembly(typeof(SqlConnector))),
                    builder.InitialCatalog), connection))
                {
                    var reader = command.ExecuteReader();

                    LogDebug($"Start fetching Send Ports time to connect {stopWatch.Elapsed.TotalMilliseconds} ms");

                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            var name = reader.GetString(0);
                            if (IsResourceFiltered(name))
                                continue;
                                                        
                            // This query's own column order applies: name, description, status,
                            // tracking, adapter id, application id and host id, all except the
                            // description non-null.
                            var bizTalkSendPort = new BizTalkSendPort
                            {
                                Name = name,
                                Description = reader.GetNullOrString(1),
                                PortStatus = reader.GetInt32(2),
                                TrackingValue = reader.GetInt32(3),
                                AdapterId = reader.GetInt32(4),
                                ApplicationId = reader.GetInt32(5),
                                HostId = reader.GetInt32(6)
                            };

                            result.Add(bizTalkSendPort);
                        }
                    }
                    else
                    {
                        LogDebug("No Send Ports found");
                    }

                    reader.Close();
                }

                LogDebug($"Fetching Send Ports ended {stopWatch.Elapsed.TotalMilliseconds} ms");
                stopWatch.Stop();
            }

            return result;
        }

        /// <summary>
        ///     Gets all Send Ports from the Management Database.
        /// </summary>
        /// <returns>A list of BizTalk SendPorts</returns>
        public List<Resource> GetSendPortResources()
        {
            var result = new List<Resource>();

            // Add Send Ports
            // ===============

            var sql = EmbeddedResources.GetString("Gallerel.MonitoringAgent.BizTalk.SQL.SelectSendPorts.sql", Assembly.GetAssembly(typeof(SqlConnector)));

            var sendPorts = SelectAllSendPorts(sql);

            foreach (var sendPort in sendPorts) // Filtering is already made
            {
                // Locate the application the resources should be put into.
                if (_applications.TryGetValue(sendPort.ApplicationId, out var application) is false || application is null)
                    continue;

                var resource = new Resource
                {
                    ApplicationId = sendPort.ApplicationId,
                    Name = sendPort.Name,
                    Description = sendPort.Description + (string.IsNullOrWhiteSpace(sendPort.Address) ? string.Empty : "\r\nURL: " + CredentialMasker.Mask(sendPort.Address)),
                    CategoryId = BizTalkCategories.SendPort
                };

                (resource.StatusCode, resource.LogText) = PortStateEvaluator.EvaluateSendPort(sendPort.PortStatus, sendPort.HandlerHostName, sendPort.HandlerHostInstanceCount);

                result.Add(resource);
            }

            // It is called with false here and with true for send port groups in
            // SelectAllSendPortGroups. It may change the evaluated entries in place before they
            // are returned.
            PortHelper.UpdateSendPortsEvaluationAccordingToReceivePortFilters(result, _settings, false);

            return result;
        }

        /// <summary>
        /// Placeholder {0} is filled with the PipelineID column only when GUIDs are wanted, and
        /// CreatePipeline then reads that GUID from ordinal 0.
        /// </summary>
        public List<BizTalkPipeline> SelectPipelines(bool includeGUID = false)
        {
            var sql = EmbeddedResources.GetString("Gallerel.MonitoringAgent.BizTalk.SQL.SelectPipelines.sql", Assembly.GetAssembly(typeof(SqlConnector)));
            return GetPipelines(string.Format(sql, includeGUID ? "[P].[PipelineID]," : string.Empty), includeGUID);
        }

        /// <summary>
        /// Formatting with an empty string removes the {0} placeholder, so the same resource serves
        /// the plain listing.
        /// </summary>
        public List<BizTalkPipeline> SelectAllPipelines()
        {
            var sql = EmbeddedResources.GetString("Gallerel.MonitoringAgent.BizTalk.SQL.SelectPipelines.sql", Assembly.GetAssembly(typeof(SqlConnector)));
            return GetPipelines(string.Format(sql, string.Empty), includeGUID: false);
        }

        /// <summary>
        /// Opens a connection for the already formatted SQL and hands the reader to
        /// ProcessPipelineResults, logging timings in debug mode.
        /// </summary>
        List<BizTalkPipeline> GetPipelines(string sql, bool includeGUID = false)
        {
            var result = new List<BizTalkPipeline>();

            var stopWatch = Stopwatch.StartNew();

            using (var connection = new SqlConnection(_settings.ConnectionString))
            {
                connection.Open();

                var builder = new SqlConnectionStringBuilder
                {
                    ConnectionString = _settings.ConnectionString
                };

                using (var command = new SqlCommand(BaseHelper.ReplaceMgmtDbPlaceholder(sql, builder.InitialCatalog), connection))
                using (var reader = command.ExecuteReader())
                {
                    LogDebug($"Start fetching Pipelines time to connect {stopWatch.Elapsed.TotalMilliseconds} ms");

                    ProcessPipelineResults(reader, result, includeGUID);
                }

                LogDebug($"Fetching Pipelines ended {stopWatch.Elapsed.TotalMilliseconds} ms");
            }

            return result;
        }

        void ProcessPipelineResults(SqlDataReader reader, List<BizTalkPipeline> result, bool includeGUID)
        {
            if (!reader.HasRows)
            {
                LogDebug("No Pipelines found");
                return;
            }

            while (reader.Read())
            {
                // Pipelines are checked against the shared application dictionary while being
                // read, unlike send ports, whose check happens later in GetSendPortResources. Rows
                // with an unknown application id never reach the result.
                var name = reader.GetString(1);
                var applicationId = reader.GetInt32(5);

                // Skip if resource is filtered out or if application does not exist.
                if (!_applications.TryGetValue(applicationId, out var application) || application is null || IsResourceFiltered(name))
                    continue;

                var pipeline = CreatePipeline(reader, includeGUID, name, applicationId);
                result.Add(pipeline);
            }
        }

        /// <summary>
        /// Column 2 is an optional description and column 6 a non-null version string. Column 4 is
        /// binary, and only its first byte is used.
        /// </summary>
        BizTalkPipeline CreatePipeline(SqlDataReader reader, bool includeGUID, string name, int applicationId)
        {
            var pipeline = new BizTalkPipeline
            {
                Name = name,
                Description = reader.GetNullOrString(2),
                TrackingValue = (GetBytes(reader, 4)[0]) & 0xf,         // For some reason BizTalk use the first byte for tracking so this converts the value so we can use it.
                ApplicationId = applicationId,
                Version = reader.GetString(6)
            };

            if (includeGUID)
            {
                pipeline.Id = reader.GetGuid(0);
            }

            return pipeline;
        }

        /// <summary>
        ///     Reads a varbinary column from a data reader.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="ordinal"></param>
        /// <returns></returns>
        private static byte[] GetBytes(SqlDataReader reader, int ordinal)
        {
            byte[] result = null;
            if (!reader.IsDBNull(ordinal))
            {
                long size = reader.GetBytes(ordinal, 0, null, 0, 0);    //get the length of data
                result = new byte[size];
                int bufferSize = 1024;
                long bytesRead = 0;
                int curPos = 0;
                while (bytesRead < size)
                {
                    bytesRead += reader.GetBytes(ordinal, curPos, result, curPos, bufferSize);
                    curPos += bufferSize;
                }
            }
            return result;
        }

        /// <summary>
        /// Selects all receivelocations
        /// </summary>
        /// <returns></returns>
        public List<BizTalkReceiveLocation> SelectAllReceiveLocationsWithHostId()
        {
            var result = new List<BizTalkReceiveLocation>();

            var stopWatch = new Stopwatch();
            stopWatch.Start();

            using (var connection = new SqlConnection(_settings.ConnectionString))
            {
                connection.Open();

                var builder = new SqlConnectionStringBuilder
                {
                    ConnectionString = _settings.ConnectionString,
                };

                var sql = EmbeddedResources.GetString("Gallerel.MonitoringAgent.BizTalk.SQL.SelectReceiveLocationsWithHostId.sql", Assembly.GetAssembly(typeof(SqlConnector)));

                using (var command = new SqlCommand(BaseHelper.ReplaceMgmtDbPlaceholder(sql, builder.InitialCatalog), connection))
                using (var reader = command.ExecuteReader())
                {
                    LogDebug($"Start fetching Receive Locations time to connect {stopWatch.Elapsed.TotalMilliseconds} ms");

                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            var name = reader.GetString(0);
                            if (IsResourceFiltered(name))
                                continue;

                            // The status in column 2 is inverted: a value of 0 means the location
                            // is enabled, so a row with 1 gives Enabled = false.
                            var bizTalkReceiveLocation = new BizTalkReceiveLocation
                            {
                                Name = name,
                                Description = reader.GetNullOrString(1),
                                Enabled = reader.GetInt32(2) == 0,
                                TrackingValue = reader.GetInt32(3),
                                ApplicationId = reader.GetInt32(4),
                                HostId = reader.GetInt32(5)
                            };

                            result.Add(bizTalkReceiveLocation);
                        }
                    }
                    else
                    {
                        LogDebug("No Receive Locations found");
                    }

                    reader.Close();
                }

                LogDebug($"Fetching Receive Locations ended {stopWatch.Elapsed.TotalMilliseconds} ms");
                stopWatch.Stop();
            }

            return result;
        }


        /// <summary>
        ///     Gets Receive Locations from Management Database.
        /// </summary>
        /// <param name="isTwoWay">true for two way ports</param>
        /// <returns>A list of BizTalk ReceiveLocation</returns>
        public List<BizTalkReceiveLocation> SelectReceiveLocationsWhereTwoWay(bool isTwoWay)
        {
            var sql = EmbeddedResources.GetString("Gallerel.MonitoringAgent.BizTalk.SQL.SelectReceiveLocations_TwoWay.sql", Assembly.GetAssembly(typeof(SqlConnector)));
            return SelectReceiveLocations(string.Format(sql, isTwoWay ? 1 : 0));
        }

        /// <summary>
        /// Selects all Receive Locations.
        /// </summary>
        /// <returns></returns>
        public List<BizTalkReceiveLocation> SelectAllReceiveLocations()
        {
            var sql = EmbeddedResources.GetString("Gallerel.MonitoringAgent.BizTalk.SQL.SelectReceiveLocations.sql", Assembly.GetAssembly(typeof(SqlConnector)));
            return SelectReceiveLocations(sql);
        }

        /// <summary>
        /// Selects a single receive locaton by name.
        /// </summary>
        /// <param name="name">The name of the receive location, case ignored.</param>
        /// <returns>The receive location or null if it does not exist.</returns>
        public BizTalkReceiveLocation SelectReceiveLocation(string name)
        {
            var sql = EmbeddedResources.GetString("Gallerel.MonitoringAgent.BizTalk.SQL.SelectReceiveLocations.sql", Assembly.GetAssembly(typeof(SqlConnector)));
            var locations = SelectReceiveLocations(sql);
            return locations.FirstOrDefault(rl => string.Equals(rl.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The shared reader for receive location queries. Columns 0 to 13 must follow the order
        /// mapped below, and the optional host columns are picked up wherever the query puts them.
        /// </summary>
        List<BizTalkReceiveLocation> SelectReceiveLocations(string sql)
        {
            var result = new List<BizTalkReceiveLocation>();

            var stopWatch = new Stopwatch();
            stopWatch.Start();

            using (var connection = new SqlConnection(_settings.ConnectionString))
            {
                connection.Open();

                var builder = new SqlConnectionStringBuilder
                {
                    ConnectionString = _settings.ConnectionString
                };

                using (var command = new SqlCommand(BaseHelper.ReplaceMgmtDbPlaceholder(sql, builder.InitialCatalog), connection))
                using (var reader = command.ExecuteReader())
                {
                    var (hostNameOrdinal, hostInstanceCountOrdinal) = GetHandlerHostOrdinals(reader);

                    // The start and end timing messages need both the settings' EnableDebugOutput
                    // and the global DebugMode, because LogDebug checks DebugMode as well.
                    if (_settings.EnableDebugOutput is true)
                    {
                        LogDebug($"Start fetching Receive Locations time to connect {stopWatch.Elapsed.TotalMilliseconds} ms");
                    }

                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            var name = reader.GetString(0);
                            if (IsResourceFiltered(name))
                                continue;

                            // Column 2 uses the same inversion as above, with 0 meaning enabled,
                            // while column 11 counts as enabled only when it equals 1. The
                            // schedule and service-window times in 8, 10, 12 and 13 are read with
                            // non-null getters.
                            var bizTalkReceiveLocation = new BizTalkReceiveLocation
                            {
                                Name = name,
                                Description = reader.GetNullOrString(1),
                                Enabled = reader.GetInt32(2) == 0,
                                TrackingValue = reader.GetInt32(3),
                                ApplicationId = reader.GetInt32(4),
                                InboundTransportURL = reader.GetNullOrString(5),
                                LastModifiedDateTime = reader.GetDateTime(6),
                                ScheduleStartEnabled = reader.GetBoolean(7),
                                ScheduleStart = reader.GetDateTime(8),
                                ScheduleStopEnabled = reader.GetBoolean(9),
                                ScheduleStop = reader.GetDateTime(10),
                                EnableServiceWindow = reader.GetInt32(11) == 1,
                                ServiceWindowStartTime = reader.GetDateTime(12),
                                ServiceWindowStopTime = reader.GetDateTime(13)
                            };

                            (bizTalkReceiveLocation.HandlerHostName, bizTalkReceiveLocation.HandlerHostInstanceCount) = ReadHandlerHost(reader, (hostNameOrdinal, hostInstanceCountOrdinal));

                            result.Add(bizTalkReceiveLocation);
                        }
                    }
                    else
                    {
                        LogDebug("No Receive Locations found");
                    }

                    reader.Close();
                }

                if (_settings.EnableDebugOutput is true)
                {
                    LogDebug($"Fetching Receive Locations ended {stopWatch.Elapsed.TotalMilliseconds} ms");
                }

                stopWatch.Stop();
            }

            return result;
        }

        /// <summary>
        ///     Gets receive port from Management Database.
        /// </summary>
        /// <param name="isTwoWay">true for two way ports</param>
        /// <param name="includeGUID">Include the GUID in the response</param>
        /// <returns>A list of BizTalk ReceivePort</returns>
        public List<BizTalkReceivePort> SelectReceivePorts(bool isTwoWay, bool includeGUID = false)
        {
            var sql = EmbeddedResources.GetString("Gallerel.MonitoringAgent.BizTalk.SQL.SelectReceivePorts_TwoWay.sql", Assembly.GetAssembly(typeof(SqlConnector)));
            return SelectReceivePorts(string.Format(sql, includeGUID ? ", [uidGUID]" : string.Empty, isTwoWay ? 1 : 0), includeGUID);
        }

        /// <summary>
        /// Maps receive ports from five fixed columns: name, optional description, tracking value,
        /// application id and two-way flag. Names excluded by the resource filter are dropped.
        /// </summary>
        List<BizTalkReceivePort> SelectReceivePorts(string sql, bool includeGUID = false)
        {
            var result = new List<BizTalkReceivePort>();

            var stopWatch = new Stopwatch();
            stopWatch.Start();

            using (var connection = new SqlConnection(_settings.ConnectionString))
            {
                connection.Open();

                var builder = new SqlConnectionStringBuilder
                {
                    ConnectionString = _settings.ConnectionString
                };

                using (var command = new SqlCommand(BaseHelper.ReplaceMgmtDbPlaceholder(sql, builder.InitialCatalog), connection))
                {
                    var reader = command.ExecuteReader();

                    LogDebug($"Start fetching Receive Locations time to connect {stopWatch.Elapsed.TotalMilliseconds} ms");

                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            var name = reader.GetString(0);
                            if (IsResourceFiltered(name))
                                continue;

                            var bizTalkReceiveLocation = new BizTalkReceivePort
                            {
                                Name = name,
                                Description = reader.GetNullOrString(1),
                                TrackingValue = reader.GetInt32(2),
                                ApplicationId = reader.GetInt32(3),
                                IsTwoWay = reader.GetBoolean(4)
                            };

                            if (includeGUID)
                            {
                                // The GUID must be the column right after the five fixed ones,
                                // which is where ", [uidGUID]" lands when SelectReceivePorts
                                // inserts it.
                                bizTalkReceiveLocation.Id = (Guid)reader.GetSqlGuid(5);
                            }

                            result.Add(bizTalkReceiveLocation);
                        }
                    }
                    else
                    {
                        LogDebug("No Receive Locations found");
                    }

                    reader.Close();
                }

                LogDebug($"Fetching Receive Locations ended {stopWatch.Elapsed.TotalMilliseconds} ms");
                stopWatch.Stop();
            }

            return result;
        }

        /// <summary>
        /// Returns a case-insensitive map from receive location name to its schedule time zone and
        /// daylight-saving flag. Any SqlException is logged as a warning, and the method then
        /// returns whatever was collected before the failure, which is empty when the connection or
        /// the command fails.
        /// </summary>
        internal Dictionary<string, (string TimeZone, bool AutoAdjustToDaylightSaving)> SelectReceiveLocationScheduleTimeZones()
        {
            var timeZones = new Dictionary<string, (string TimeZone, bool AutoAdjustToDaylightSaving)>(StringComparer.OrdinalIgnoreCase);

            try
            {
                using var connection = new SqlConnection(_settings.ConnectionString);
                connection.Open();

                var builder = new SqlConnectionStringBuilder
                {
                    ConnectionString = _settings.ConnectionString
                };

                var sql = EmbeddedResources.GetString("Gallerel.MonitoringAgent.BizTalk.SQL.SelectReceiveLocationScheduleTimeZones.sql", _currentAssembly);

                using var command = new SqlCommand(BaseHelper.ReplaceMgmtDbPlaceholder(sql, builder.InitialCatalog), connection);
                using var reader = command.ExecuteReader();

                while (reader.Read())
                {
                    // Rows without a name cannot be looked up and are skipped.
                    if (reader.IsDBNull(0))
                        continue;

                    // A repeated name overwrites the earlier entry. A NULL daylight-saving column
                    // counts as true, while a NULL time zone is stored as null.
                    timeZones[reader.GetString(0)] = (reader.GetNullOrString(1), reader.IsDBNull(2) || reader.GetBoolean(2));
                }
            }
            catch (SqlException ex)
            {
                // A new builder is made here because the one in the try block is out of scope. It
                // supplies the server and database names for the warning.
                var builder = new SqlConnectionStringBuilder
                {
                    ConnectionString = _settings.ConnectionString
                };

                LogWarning($"Failed to read Receive Location schedule time zones from '{builder.DataSource}', database '{builder.InitialCatalog}'. Schedules are evaluated in the agent's local time zone", ex);
            }

            return timeZones;
        }

        /// <summary>
        /// Returns null when the location is null or has neither a start nor a stop schedule
        /// enabled. Otherwise it copies both flags and times, and adds the time zone only when the
        /// location's name is found in the map.
        /// </summary>
        internal static ReceiveLocationSchedule CreateSchedule(BizTalkReceiveLocation receiveLocation, IDictionary<string, (string TimeZone, bool AutoAdjustToDaylightSaving)> timeZones)
        {
            if (receiveLocation is null || (!receiveLocation.ScheduleStartEnabled && !receiveLocation.ScheduleStopEnabled))
                return null;

            var schedule = new ReceiveLocationSchedule
            {
                StartEnabled = receiveLocation.ScheduleStartEnabled,
                Start = receiveLocation.ScheduleStart,
                StopEnabled = receiveLocation.ScheduleStopEnabled,
                Stop = receiveLocation.ScheduleStop
            };

            // A null map, a null name or a missing entry leaves the time zone fields at whatever
            // ReceiveLocationSchedule starts with.
            if (timeZones is not null
                && receiveLocation.Name is not null
                && timeZones.TryGetValue(receiveLocation.Name, out var timeZone))
            {
                schedule.TimeZone = timeZone.TimeZone;
                schedule.AutoAdjustToDaylightSaving = timeZone.AutoAdjustToDaylightSaving;
            }

            return schedule;
        }

        /// <summary>
        /// Gets all Receive Locations from the Management Database.
        /// </summary>
        /// <returns>A list of BizTalk ReceiveLocations</returns>
        public List<Resource> GetReceiveLocationResources()
        {
            var result = new List<Resource>();

            // Add Receive Locations from database.
            //======================================

            var receiveLocations = SelectAllReceiveLocations(); // Filtering is already made
            // The time zone query runs only if at least one location has a schedule. Otherwise
            // null is passed, and CreateSchedule returns before it would look anything up.
            var timeZones = receiveLocations.Any(rl => rl.ScheduleStartEnabled || rl.ScheduleStopEnabled)
                ? SelectReceiveLocationScheduleTimeZones()
                : null;

            foreach (var receiveLocation in receiveLocations)
            {
                // As for send ports, a non-blank URL is appended only after CredentialMasker.Mask
                // has processed it.
                var description = receiveLocation.Description + (string.IsNullOrWhiteSpace(receiveLocation.InboundTransportURL) ? string.Empty : "\r\nURL: " + CredentialMasker.Mask(receiveLocation.InboundTransportURL));

                if (_applications.TryGetValue(receiveLocation.ApplicationId, out var application) is false || application is null)
                    continue;

                {
                    var resource = new Resource
                    {
                        Name = receiveLocation.Name,
                        Description = description,
                        ApplicationId = receiveLocation.ApplicationId,
                        CategoryId = BizTalkCategories.ReceiveLocation
                    };

                    (resource.StatusCode, resource.LogText) = PortStateEvaluator.EvaluateReceiveLocation(
                        receiveLocation.Enabled,
                        receiveLocation.HandlerHostName,
                        receiveLocation.HandlerHostInstanceCount,
                        CreateSchedule(receiveLocation, timeZones),
                        null);

                    result.Add(resource);
                }
            }

            return result;
        }
        /// <summary>
        /// Reads send port groups into resources, filtering rows as it goes, and evaluates each
        /// group's status. The whole list is then passed to PortHelper with true, the group form of
        /// the call used for send ports.
        /// </summary>
        public List<Resource> SelectAllSendPortGroups()
        {
            var result = new List<Resource>();

            var stopWatch = Stopwatch.StartNew();

            using (var connection = new SqlConnection(_settings.ConnectionString))
            {
                connection.Open();

                var builder = new SqlConnectionStringBuilder
                {
                    ConnectionString = _settings.ConnectionString
                };

                var sql = EmbeddedResources.GetString("Gallerel.MonitoringAgent.BizTalk.SQL.SelectSendPortGroups.sql", Assembly.GetAssembly(typeof(SqlConnector)));

                using (var command = new SqlCommand(BaseHelper.ReplaceMgmtDbPlaceholder(sql, builder.InitialCatalog), connection))
                using (var reader = command.ExecuteReader())
                {
                    LogDebug($"Start fetching Send Port Groups time to connect {stopWatch.Elapsed.TotalMilliseconds} ms");

                    ProcessSendPortGroupResults(reader, result);
                }

                PortHelper.UpdateSendPortsEvaluationAccordingToReceivePortFilters(result, _settings, true);

                LogDebug($"Fetching Send Port Groups ended {stopWatch.Elapsed.TotalMilliseconds} ms");
            }

            return result;
        }

        void ProcessSendPortGroupResults(SqlDataReader reader, List<Resource> resources)
        {
            if (!reader.HasRows)
            {
                LogDebug("No Send Port Groups found");
                return;
            }

            while (reader.Read())
            {
                // The application id in column 3 is checked before the name in column 0 is
                // filtered, so rows with an unknown application are never tested against the
                // filters.
                var applicationId = reader.GetInt32(3);

                if (_applications.TryGetValue(applicationId, out var application) is false || application is null)
                    continue;

                var name = reader.GetString(0);

                if (IsResourceFiltered(name))
                    continue;

                var resource = CreateSendPortGroupResource(reader, name, applicationId);
                resources.Add(resource);
            }
        }

        /// <summary>
        /// Column 1 is an optional description and column 2 the group's non-null status code, which
        /// PortStateEvaluator.EvaluateSendPortGroup turns into a status and log text.
        /// </summary>
        static Resource CreateSendPortGroupResource(SqlDataReader reader, string name, int applicationId)
        {
            var resource = new Resource
            {
                Name = name,
                Description = reader.GetNullOrString(1),
                ApplicationId = applicationId,
                CategoryId = BizTalkCategories.SendPortGroup
            };

            SetSendPortGroupStatus(resource, reader.GetInt32(2));
            return resource;
        }

        static void SetSendPortGroupStatus(Resource resource, int portStatus)
        {
            (resource.StatusCode, resource.LogText) = PortStateEvaluator.EvaluateSendPortGroup(portStatus);
        }

        /// <summary>
        /// Returns BizTalk Hosts and Host instances.
        /// </summary>
        /// <returns></returns>
        public List<BizTalkServiceHost> SelectHostAndHostInstancesInformation()
        {
            var result = new List<BizTalkServiceHost>();

            var stopWatch = new Stopwatch();
            stopWatch.Start();
            using (var connection = new SqlConnection(_settings.ConnectionString))
            {
                connection.Open();

                var builder = new SqlConnectionStringBuilder
                {
                    ConnectionString = _settings.ConnectionString
                };

                var sql = "SelectHostAndHostInstancesInformation";

                using (var command = new SqlCommand(BaseHelper.ReplaceMgmtDbPlaceholder(EmbeddedResources.GetString($"Gallerel.MonitoringAgent.BizTalk.SQL.{sql}.sql", Assembly.GetAssembly(typeof(SqlConnector))),
                    builder.InitialCatalog), connection))
                {
                    var reader = command.ExecuteReader();

                    LogDebug($"Start fetching Host and Host instances, time to connect {stopWatch.Elapsed.TotalMilliseconds} ms");

                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            var name = reader.GetString(0);

                            if (IsResourceFiltered(name))
                                continue;

                            // The host name, host id and server columns must be non-null. The
                            // description and the group name in column 7 may be NULL.
                            var bizTalkSendPort = new BizTalkServiceHost
                            {
                                Host = name,
                                HostId = reader.GetInt32(1),
                                Server = reader.GetString(2),
                                Description = reader.GetNullOrString(4),
                                NTGroupName = reader.GetNullOrString(7)
                            };

                            // A NULL in column 6 leaves IsDisabled at its default. Only a value of
                            // exactly 1 marks the entry as disabled.
                            if (!reader.IsDBNull(6))
                            {
                                bizTalkSendPort.IsDisabled = reader.GetInt32(6) == 1;
                            }

                            result.Add(bizTalkSendPort);
                        }
                    }
                    else
                    {
                        LogDebug("No Host And/or Host Instances found");
                    }

                    reader.Close();
                }

                LogDebug($"Fetching Host And Host Instances ended {stopWatch.Elapsed.TotalMilliseconds} ms");
                stopWatch.Stop();
            }

            return result;
        }

        /// <summary>
        /// Returns all Orchestrations.
        /// </summary>
        public List<BizTalkOrchestration> SelectAllOrchestrationsWithTracking()
        {
            var result = new List<BizTalkOrchestration>();

            var stopWatch = Stopwatch.StartNew();

            using (var connection = new SqlConnection(_settings.ConnectionString))
            {
                connection.Open();

                var builder = new SqlConnectionStringBuilder
                {
                    ConnectionString = _settings.ConnectionString
                };

                var sql = EmbeddedResources.GetString("Gallerel.MonitoringAgent.BizTalk.SQL.SelectOrchestrationsWithTracking.sql", Assembly.GetAssembly(typeof(SqlConnector)));

                using (var command = new SqlCommand(BaseHelper.ReplaceMgmtDbPlaceholder(sql, builder.InitialCatalog), connection))
                using (var reader = command.ExecuteReader())
                {
                    LogDebug($"Start fetching Orchestrations time to connect {stopWatch.Elapsed.TotalMilliseconds} ms");

                    ProcessOrchestrationWithTrackingResults(reader, result);
                }

                LogDebug($"Fetching Orchestrations ended {stopWatch.Elapsed.TotalMilliseconds} ms");
            }

            return result;
        }

        /// <summary>
        /// Stops early on an empty result. Each row whose name in column 1 passes the resource
        /// filter is mapped, and no application check is made here.
        /// </summary>
        void ProcessOrchestrationWithTrackingResults(SqlDataReader reader, List<BizTalkOrchestration> result)
        {
            if (!reader.HasRows)
            {
                LogDebug("No Orchestrations found");
                return;
            }

            while (reader.Read())
            {
                var name = reader.GetString(1);
                if (IsResourceFiltered(name))
                    continue;

                var orchestration = CreateOrchestrationWithTracking(reader, name);
                result.Add(orchestration);
            }
        }

        /// <summary>
        /// Column 0 holds a GUID and column 5 an optional host id, which stays null when the column
        /// is NULL. Status, application id and version must be non-null.
        /// </summary>
        static BizTalkOrchestration CreateOrchestrationWithTracking(SqlDataReader reader, string name)
        {
            var orchestration = new BizTalkOrchestration
            {
                Id = (Guid)reader.GetSqlGuid(0),
                Name = name,
                Description = reader.GetNullOrString(2),
                Status = reader.GetInt32(3),
                ApplicationId = reader.GetInt32(4),
                HostId = reader.IsDBNull(5) ? default(int?) : reader.GetInt32(5),
                Version = reader.GetString(6)
            };

            SetOrchestrationTrackingValue(orchestration, reader);
            return orchestration;
        }

        /// <summary>
        /// Only the first byte of the binary column 7 is kept, unmasked, unlike the four-bit mask
        /// used for pipelines. A NULL or zero-length value leaves TrackingValue unchanged.
        /// </summary>
        static void SetOrchestrationTrackingValue(BizTalkOrchestration orchestration, SqlDataReader reader)
        {
            var trackingValue = reader.GetSqlBytes(7);
            if (trackingValue is not null && !trackingValue.IsNull && trackingValue.Length > 0)
            {
                orchestration.TrackingValue = trackingValue[0];
            }
        }

        /// <summary>
        /// Returns all Orchestrations with host Id.
        /// </summary>
        public List<BizTalkOrchestration> SelectAllOrchestrationsWithHostId()
        {
            var result = new List<BizTalkOrchestration>();

            var stopWatch = new Stopwatch();
            stopWatch.Start();
            using (var connection = new SqlConnection(_settings.ConnectionString))
            {
                connection.Open();

                var builder = new SqlConnectionStringBuilder
                {
                    ConnectionString = _settings.ConnectionString
                };

                var sql = EmbeddedResources.GetString("Gallerel.MonitoringAgent.BizTalk.SQL.SelectOrchestrations.sql", Assembly.GetAssembly(typeof(SqlConnector)));

                using (var command = new SqlCommand(BaseHelper.ReplaceMgmtDbPlaceholder(sql, builder.InitialCatalog), connection))
                {
                    var reader = command.ExecuteReader();

                    LogDebug($"Start fetching Orchestrations time to connect {stopWatch.Elapsed.TotalMilliseconds} ms");

                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            var name = reader.GetString(0);
                            if (IsResourceFiltered(name))
                                continue;

                            var bizTalkOrchestration = new BizTalkOrchestration
                            {
                                Name = name,
                                Description = reader.GetNullOrString(1),
                                Status = reader.GetInt32(2),
                                ApplicationId = reader.GetInt32(3)
                            };

                            if (reader.IsDBNull(4))
                            {
                                bizTalkOrchestration.HostId = null;
                            }
                            else
                            {
                                bizTalkOrchestration.HostId = reader.GetInt32(4);
                            }
                            bizTalkOrchestration.Version = reader.GetString(5);

                            // Columns 6 and 8 must be non-null integers. The host name and the
                            // unbound-ports text may be NULL.
                            bizTalkOrchestration.PortStatus = reader.GetInt32(6);
                            bizTalkOrchestration.HostName = reader.GetNullOrString(7);
                            bizTalkOrchestration.HostInstanceCount = reader.GetInt32(8);
                            bizTalkOrchestration.UnboundPorts = reader.GetNullOrString(9);

                            result.Add(bizTalkOrchestration);

                        }
                    }
                    else
                    {
                        LogDebug("No Orchestrations found");
                    }

                    reader.Close();
                }

                LogDebug($"Fetching Orchestrations ended {stopWatch.Elapsed.TotalMilliseconds} ms");
                stopWatch.Stop();
            }
            return result;
        }

        /// <summary>
        /// Does nothing unless the agent database is enabled. Otherwise it inserts one audit row
        /// through a new AuditsDataAccess bound to the agent database's connection string, and any
        /// insert failure propagates to the caller.
        /// </summary>
        public void Audit(string resourceName, string categoryName, string applicationName, string operation, string userIdentity)
        {
            if (_settings.UseMonitorAgentDatabase)
            {
                var auditDataAccess = new AuditsDataAccess(_settings.MonitorAgentConnectionString);

                auditDataAccess.Insert(new Audit
                {
                    ApplicationName = applicationName,
                    Name = resourceName,
                    Type = categoryName,
                    Operation = operation,
                    CreatedBy = userIdentity
                });
            }
        }

        /// <summary>
        /// Returns null when the agent database is disabled. Otherwise it looks up the latest
        /// host-instance audit for the given name and application.
        /// </summary>
        public Audit GetHostInstanceLastAudit(string name, string applicationName)
        {
            if (_settings.UseMonitorAgentDatabase is false)
                return null;

            var auditsDataAccess = new AuditsDataAccess(_settings.MonitorAgentConnectionString);

            // The asynchronous lookup is awaited synchronously. GetAwaiter().GetResult() rethrows
            // the original exception rather than wrapping it in an AggregateException.
            return auditsDataAccess
                .SelectLastModifiedHostInstanceAsync(name, applicationName, _settings.SqlCommandTimeoutSeconds)
                .GetAwaiter()
                .GetResult();
        }

        /// <summary>
        /// Returns orchstrations from cache
        /// </summary>
        /// <returns></returns>
        public List<Resource> GetOrchestrationResources()
        {
            var cache = new Gallerel.Libraries.Api.Extensions.Cache();

            var resources = (List<Resource>)cache.Get(_orchestrationResourcesCacheKey);

            if (resources is null)
            {
                lock (_orchestrationResourcesLock)
                {
                    // Second check inside lock to prevent concurrent cache misses
                    resources = (List<Resource>)cache.Get(_orchestrationResourcesCacheKey);

                    if (resources is null)
                    {
                        resources = BuildOrchestrationResources();

                        // The list lives for 5 on the same scale where the version cache uses 3600
                        // for one hour, so roughly five seconds. If BuildOrchestrationResources
                        // throws, nothing is cached and the next call tries again.
                        cache.Add(_orchestrationResourcesCacheKey, resources, Libraries.Api.Extensions.CachePriority.Default, 5);
                    }
                }
            }

            return resources;
        }

        /// <summary>
        /// Turns the orchestrations into resources, dropping those whose application is not in the
        /// shared dictionary. It gives names unique within an application, ignoring case, and logs
        /// and rethrows any failure.
        /// </summary>
        private List<Resource> BuildOrchestrationResources()
        {
            try
            {
                var result = new List<Resource>();

                // Sorting by name and then by descending version means that, among orchestrations
                // with the same name, the one that sorts first keeps the plain name and later ones
                // get numbered names. Versions are compared as strings.
                var orchestrations = SelectAllOrchestrationsWithHostId()
                    .OrderBy(o => o.Name)
                    .ThenByDescending(o => o.Version);

                // Add Orchestrations
                //===================
                foreach (var orchestration in orchestrations) // Filtering is already made
                {
                    if (_applications.TryGetValue(orchestration.ApplicationId, out var application) is false || application is null)
                        continue;

                    var resource = CreateOrchestrationResource(orchestration);
                    ApplyUniqueNaming(result, resource);
                    result.Add(resource);
                }

                return result;
            }
            catch (Exception ex)
            {
                LogError("Failed to return orchestration resources", ex);
                throw;
            }
        }

        /// <summary>
        /// The description always begins with the version line and then the description line, even
        /// when the orchestration has no description.
        /// </summary>
        private Resource CreateOrchestrationResource(BizTalkOrchestration orchestration)
        {
            var resource = new Resource
            {
                Name = orchestration.Name,
                Description = "Version: " + orchestration.Version + "\r\nDescription: " + orchestration.Description,
                ApplicationId = orchestration.ApplicationId,
                CategoryId = BizTalkCategories.Orchestration
            };

            SetOrchestrationStatus(resource, orchestration);
            return resource;
        }

        /// <summary>
        /// Status code and log text come from OrchestrationStateEvaluator.Evaluate, applied to the
        /// whole orchestration model.
        /// </summary>
        private static void SetOrchestrationStatus(Resource resource, BizTalkOrchestration orchestration)
        {
            var (status, message) = OrchestrationStateEvaluator.Evaluate(orchestration);
            resource.StatusCode = status;
            resource.LogText = message;
        }

        /// <summary>
        /// Renames a resource only when its name already exists within the same application,
        /// ignoring case. The original name and the counter are recorded at the front of the
        /// description.
        /// </summary>
        static void ApplyUniqueNaming(List<Resource> result, Resource resource)
        {
            var originalName = GetUniqueNameAndCount(result, resource.Name, resource.ApplicationId, out var nameCount);
            if (originalName is not null)
            {
                resource.Description = $"Original name is: {resource.Name}. The [{nameCount}] at the end is to handle the fact that Resources in Gallerel are unique by case ignored names\r\n{resource.Description}";
                resource.Name = originalName;
            }
        }

        /// <summary>
        /// Counts upward until the candidate name is free within the application. For example, with
        /// "Proc" already present in application 5, "proc" clashes at 0, "proc [1]" is free, so it
        /// returns "proc [1]" with count 1. It returns null when there is no clash.
        /// </summary>
        static string GetUniqueNameAndCount(IEnumerable<Resource> result, string resourceName, int applicationId, out int nameCount)
        {
            var cnt = 0;

            while (result.Any(r =>
                (r.ApplicationId == applicationId)
                && (string.Compare(r.Name, resourceName + AppendCount(cnt), ignoreCase: true) == 0)))
                cnt++; // Next counter to try

            nameCount = cnt;
            return cnt > 0
                ? $"{resourceName} [{cnt}]"
                : null;
        }

        /// <summary>
        /// Adds nothing for 0, so the first candidate tried is the bare name, and adds " [n]" for
        /// higher counts.
        /// </summary>
        static string AppendCount(int cnt)
        {
            return cnt > 0
                ? $" [{cnt}]"
                : string.Empty;
        }

        /// <summary>
        /// Returns services. Does not include Send Ports, Orchestrations and Receive Locations.
        /// </summary>
        public List<BizTalkService> GetServices()
        {
            var result = new List<BizTalkService>();

            var stopWatch = new Stopwatch();
            stopWatch.Start();
            using (var connection = new SqlConnection(_settings.ConnectionString))
            {
                connection.Open();

                var builder = new SqlConnectionStringBuilder
                {
                    ConnectionString = _settings.ConnectionString
                };

                // Note: Due to string.Format, we need to keep { and } as {{ and }}, otherwise it will try to expand on them.
                // https://stackoverflow.com/questions/25313342/formatting-strings-with-double-curly-brackets-in-c-sharp
                var sql = EmbeddedResources.GetString("Gallerel.MonitoringAgent.BizTalk.SQL.SelectServices.sql", Assembly.GetAssembly(typeof(SqlConnector)));
                // The three category ids fill placeholders {0} to {2} in the SQL. This is how
                // those categories get excluded, as the summary says.
                sql = string.Format(sql, BizTalkCategories.Orchestration, BizTalkCategories.ReceivePort, BizTalkCategories.SendPort);

                using (var command = new SqlCommand(BaseHelper.ReplaceMgmtDbPlaceholder(sql, builder.InitialCatalog), connection))
                {
                    var reader = command.ExecuteReader();

                    LogDebug($"Start fetching Services time to connect {stopWatch.Elapsed.TotalMilliseconds} ms");

                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            var bizTalkService = new BizTalkService
                            {
                                Id = reader.GetGuid(0),
                                Name = reader.GetString(1),
                                ApplicationId = reader.GetInt32(2),
                                Type = reader.GetInt32(3),
                                Version = reader.GetString(4)
                            };

                            result.Add(bizTalkService);
                        }
                    }
                    else
                    {
                        LogDebug("No Services found");
                    }

                    reader.Close();
                }

                LogDebug($"Fetching Services ended {stopWatch.Elapsed.TotalMilliseconds} ms");
                stopWatch.Stop();
            }

            return result;
        }

        /// <summary>
        /// Returns the group information from the BizTalk Management database.
        /// </summary>
        /// <returns>BizTalkGroup</returns>
        public BizTalkGroup GetGroupInformation()
        {
            return SelectGroupInformation();
        }

        /// <summary>
        /// Returns groups information in special cases where it must be cached locally, ie. in logic app agent.
        /// </summary>
        /// <returns>BizTalkGroup</returns>
        public BizTalkGroup GetExtendedGroupInformation()
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            // No connection has been opened yet, so this elapsed time is close to zero.
            LogDebug($"Start fetching Group time to connect {stopWatch.Elapsed.TotalMilliseconds} ms");

            var group = SelectGroupInformation();

            // SelectAllApplications calls SelectGroupInformation again, which the cache normally
            // answers, and appends the group pseudo-application to this list.
            group.Applications = SelectAllApplications();

            var sql = EmbeddedResources.GetString("Gallerel.MonitoringAgent.BizTalk.SQL.SelectSendPorts.sql", Assembly.GetAssembly(typeof(SqlConnector)));
            group.SendPorts = SelectAllSendPorts(sql);
            group.ReceiveLocations = SelectAllReceiveLocations();
            group.ServiceHosts = SelectHostAndHostInstancesInformation();
            group.SendPortGroups = SelectAllSendPortGroups();
            group.Orchestrations = SelectAllOrchestrationsWithHostId();

            LogDebug($"Fetching complete Group information ended {stopWatch.Elapsed.TotalMilliseconds} ms");
            stopWatch.Stop();

            return group;
        }

        /// <summary>
        /// Returns the group information from the BizTalk Management database.
        /// </summary>
        /// <returns>BizTalkGroup</returns>
        internal BizTalkGroup SelectGroupInformation()
        {
            var cache = new Cache();
            var cacheKey = "groupInformation";

            var group = (BizTalkGroup)cache.Get(cacheKey);

            // Only a cache miss opens a connection. Every other call returns the cached object.
            if (group is null)
            {
                using (var connection = new SqlConnection(_settings.ConnectionString))
                {
                    connection.Open();

                    var builder = new SqlConnectionStringBuilder
                    {
                        ConnectionString = _settings.ConnectionString
                    };

                    var sql = "SelectGroupInformation";
                    using (var command = new SqlCommand(BaseHelper.ReplaceMgmtDbPlaceholder(EmbeddedResources.GetString($"Gallerel.MonitoringAgent.BizTalk.SQL.{sql}.sql", Assembly.GetAssembly(typeof(SqlConnector))),
                        builder.InitialCatalog), connection))
                    {
                        var reader = command.ExecuteReader();
                        if (reader.HasRows)
                        {
                            // Will only read one row!
                            while (reader.Read())
                            {
                                // All twenty-one columns use non-null getters. If more than one
                                // row comes back, each overwrites group, so the last row read is
                                // kept.
                                group = new BizTalkGroup
                                {
                                    Name = reader.GetString(0),
                                    DateModified = reader.GetDateTime(1),
                                    BizTalkAdminGroup = reader.GetString(2),
                                    BizTalkOperatorGroup = reader.GetString(3),
                                    BizTalkB2BOperatorGroup = reader.GetString(4),
                                    TrackingDBServerName = reader.GetString(5),
                                    TrackingDBName = reader.GetString(6),
                                    SubscriptionDBServerName = reader.GetString(7),
                                    SubscriptionDBName = reader.GetString(8),
                                    TrackAnalysisServerName = reader.GetString(9),
                                    TrackAnalysisDBName = reader.GetString(10),
                                    BamDBServerName = reader.GetString(11),
                                    BamDBName = reader.GetString(12),
                                    RuleEngineDBServerName = reader.GetString(13),
                                    RuleEngineDBName = reader.GetString(14),
                                    SSOServerName = reader.GetString(15),
                                    GlobalTrackingOption = reader.GetInt32(16) == 1,
                                    ConfigurationCacheRefreshInterval = reader.GetInt32(17),
                                    LMSFragmentSize = reader.GetInt32(18),
                                    LMSThreshold = reader.GetInt32(19),
                                    DefaultHostName = reader.GetString(20),
                                    BizTalkMgmtDBName = builder.InitialCatalog,
                                    BizTalkMgmtDBServerName = builder.DataSource
                                };
                            }
                        }

                        reader.Close();
                    }
                }

                // Kept for 900 on the same scale where 3600 marks one hour, so about fifteen
                // minutes. The add runs even when no row was read and group is still null.
                cache.Add(cacheKey, group, Libraries.Api.Extensions.CachePriority.Default, 900d);
            }

            return group;
        }
    }
}
