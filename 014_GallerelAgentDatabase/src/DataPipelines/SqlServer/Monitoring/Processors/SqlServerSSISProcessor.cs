/*
 * Turns SQL Server full-state messages into one flat collection of SSIS monitoring entries: an
 * instance entry per connection, and project and package entries under an application path of
 * connection, folder and project. ProcessAsync sends each message either to HandleDeletion or to
 * ProcessSSIS. ProcessSSIS resolves the connection settings, records the instance status, then
 * walks folders, projects and packages, and finally writes the unavailable placeholders. Every
 * write goes through AddOrUpdate, which matches existing entries by name, category and
 * application, ignoring case for the text parts. Failed executions mark packages as failed unless
 * they started at or before a configured clear date.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Database.DataPipelines.SqlServer.Monitoring.Models;
using Gallerel.Agent.Database.Models;
using Gallerel.Agent.Database.Services;
using Gallerel.Agent.Database.Settings;
using Gallerel.Agent.Database.Settings.Database.SqlServer;
using Gallerel.Agent.Database.Utilities;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Database.DataPipelines.SqlServer.Monitoring.Processors;

public class SqlServerSSISProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly ILogger<SqlServerSSISProcessor> _logger;
    private readonly IOptionsMonitor<AgentSettingsModel> _agentSettings;
    private readonly SqlServerHelperService _sqlServerHelper;

    public SourceType HandledType => SourceType.SqlServerSSIS;

    /// <summary>
    /// Set to true when a message reports that initial collection is complete; nothing in this
    /// class sets it back to false.
    /// </summary>
    public bool InitialProsessingComplete { get; set; }

    /// <summary>
    /// The state shared by every method here: AddOrUpdate adds and replaces entries, while
    /// RemoveUnavailablePlaceholder and HandleDeletion remove them. It starts empty.
    /// </summary>
    public ResourceCollection Resources { get; } = [];

    public SqlServerSSISProcessor(IOptionsMonitor<AgentSettingsModel> options,
        ILogger<SqlServerSSISProcessor> logger,
        SqlServerHelperService sqlServerHelper)
    {
        _logger = logger;
        _agentSettings = options;
        _sqlServerHelper = sqlServerHelper;
    }

    /// <summary>
    /// Does its work synchronously and returns a completed task; the token is not used. A message
    /// without SqlServerFullStateData is ignored, and any exception is logged rather than rethrown.
    /// </summary>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        try
        {
            if (message.SqlServerFullStateData is { } state)
            {
                // A message with InitialCollectionComplete set only raises the flag and is not
                // processed as data; otherwise the Delete flag decides between deletion and
                // processing.
                if (!state.InitialCollectionComplete)
                {
                    if (state.Delete) HandleDeletion(message.SqlServerFullStateData);
                    else ProcessSSIS(message.SqlServerFullStateData);
                }
                else
                {
                    _logger.LogInformation("Initial collection complete for SSIS processor");
                    InitialProsessingComplete = true;
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error processing SSIS message of type: {Type}", message.Type);
        }

        return Task.CompletedTask;
    }

    private void ProcessSSIS(SqlServerFullStateData fullStateData)
    {
        // ApplicationName is used both to look up the connection settings and as the root of every
        // application path built below.
        var connectionName = fullStateData.ApplicationName;

        try
        {
            _logger.LogDebug("Processing SSIS data for connection: {ConnectionName}", connectionName);

            // Without matching settings nothing is recorded, not even the instance status, so
            // entries from earlier messages stay as they were.
            var connectionSettings = GetConnectionSettings(connectionName);
            if (connectionSettings == null)
            {
                _logger.LogWarning("Connection settings not found for connection: {ConnectionName}", connectionName);
                return;
            }

            // Check if SQL Server connection is available
            if (fullStateData.SqlServerInstance is not null && !fullStateData.SqlServerInstance.IsConnectionAvailable)
            {
                _logger.LogWarning("SQL Server connection unavailable for: {ConnectionName}, marking SSIS instance as unavailable", connectionName);
                // This entry has the same name, category and application as the healthy instance
                // entry, so AddOrUpdate replaces any earlier Ok entry. Project and package entries
                // are left unchanged. A null SqlServerInstance does not take this path.
                AddOrUpdate(new Resource
                {
                    Application = connectionName,
                    ApplicationDescription = fullStateData.Description,
                    CategoryId = CategoryTypeService.SsisInstance.CategoryId,
                    StatusCode = ResourceStatusCodeDto.Timeout,
                    Name = Constants.SSISInstance,
                    Description = "SQL Server Integration Services",
                    LogText = "Failed to evaluate SSIS because there is no connection to the SQL Server"
                });
                return;
            }

            var sqlServerSSISData = fullStateData.SqlServerSSIS;

            // Without an SSIS section the method returns before touching the instance entry, so
            // its previous status remains.
            if (sqlServerSSISData?.SSIS == null)
            {
                _logger.LogDebug("No SSIS data available for connection: {ConnectionName}", connectionName);
                return;
            }

            // SSIS Instance resource
            var ssisInstanceResource = new Resource
            {
                Application = connectionName,
                ApplicationDescription = fullStateData.Description,
                CategoryId = CategoryTypeService.SsisInstance.CategoryId,
                StatusCode = ResourceStatusCodeDto.Ok,
                Name = Constants.SSISInstance,
                Description = "SQL Server Integration Services"
            };

            // Here SQL Server is reachable but SSIS is not, so the instance is marked Timeout and
            // its log text comes from the stored connection exception.
            if (!sqlServerSSISData.SSIS.IsConnectionAvailable)
            {
                _logger.LogWarning("SSIS connection unavailable for: {ConnectionName}", connectionName);
                ssisInstanceResource.StatusCode = ResourceStatusCodeDto.Timeout;
                ssisInstanceResource.LogText = _sqlServerHelper.GetSqlExceptionLogText(sqlServerSSISData?.SSIS?.ConnectionException);
            }
            else
            {
                _logger.LogDebug("SSIS instance connected successfully for: {ConnectionName}", connectionName);
            }

            AddOrUpdate(ssisInstanceResource);

            // The instance status is written first so that an unreachable SSIS still shows up as
            // Timeout; only then are projects skipped.
            if (!sqlServerSSISData.SSIS.IsConnectionAvailable)
                return;

            ProcessSSISProjectsAndPackages(fullStateData, connectionName, connectionSettings, sqlServerSSISData);

            _logger.LogInformation("Completed processing SSIS data for connection: {ConnectionName}", connectionName);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error processing SSIS data for connection: {ConnectionName}", connectionName);
        }
    }

    /// <summary>
    /// Separate try/catch blocks for each folder and each project let one failing item be logged
    /// while the others are still processed.
    /// </summary>
    private void ProcessSSISProjectsAndPackages(SqlServerFullStateData fullStateData,
        string connectionName, SqlServerSettings connectionSettings,
        SqlServerSSISData data)
    {
        // Process all folders, projects, and packages
        var folderCount = data.SSIS.Folders.Count;
        _logger.LogDebug("Processing {FolderCount} SSIS folders for connection: {ConnectionName}", folderCount, connectionName);

        foreach (var folder in data.SSIS.Folders)
        {
            try
            {
                var projectCount = folder.Projects.Count;
                _logger.LogDebug("Processing SSIS folder: {FolderName} with {ProjectCount} projects for connection: {ConnectionName}",
                    folder.Name, projectCount, connectionName);

                foreach (var project in folder.Projects)
                {
                    try
                    {
                        ProcessSSISProject(fullStateData, connectionName, connectionSettings, data, folder, project);
                    }
                    catch (Exception projectEx)
                    {
                        _logger.LogError(projectEx, "Error processing SSIS project: {ProjectName} in folder: {FolderName} for connection: {ConnectionName}",
                            project.Name, folder.Name, connectionName);
                    }
                }
            }
            catch (Exception folderEx)
            {
                _logger.LogError(folderEx, "Error processing SSIS folder: {FolderName} for connection: {ConnectionName}",
                    folder.Name, connectionName);
            }
        }

        // Placeholders are written after every project, so any placeholder that matches an entry
        // from the walk by name, category and application replaces that entry.
        ProcessUnavailableSpecificResources(fullStateData, connectionName, data);
    }

    private void ProcessSSISProject(SqlServerFullStateData fullStateData, string connectionName,
        SqlServerSettings connectionSettings, SqlServerSSISData data,
        SSISFolder folder, SSISProjectInfo project)
    {
        // For example, connection "Prod", folder "ETL" and project "Load" give "Prod/ETL/Load".
        // The project entry and each of its packages share this application.
        var applicationName = $"{connectionName}/{folder.Name}/{project.Name}";
        var projectSettings = connectionSettings.SSIS.GetSSISProject(folder.Name, project.Name);

        // Ignore the settings of disabled projects
        if (projectSettings is { Enabled: false })
        {
            // Settings of a disabled project are treated as if absent, so CheckClearDateTime keeps
            // every execution for it.
            projectSettings = null;
        }

        _logger.LogDebug("Processing SSIS project: {ProjectName} in folder: {FolderName} with {PackageCount} packages for connection: {ConnectionName}",
            project.Name, folder.Name, project.Packages.Count, connectionName);

        // SSIS Project resource
        var projectResource = new Resource
        {
            Application = applicationName,
            ApplicationDescription = fullStateData.Description,
            CategoryId = CategoryTypeService.SsisProject.CategoryId,
            StatusCode = ResourceStatusCodeDto.Ok,
            Name = project.Name,
            Description = project.Description ?? string.Empty
        };
        // The project entry is always Ok; failed executions only change the status of package
        // entries.
        AddOrUpdate(projectResource);

        // Get failed executions for this project (filtered by ClearDateTime if applicable)
        var failedExecutions = data.SSIS.FailedExecutions
            .Where(e => (e.ObjectType == SSISObjectType.Project || e.ObjectType == SSISObjectType.Package) && e.ObjectId == project.ProjectId)
            .Where(e => CheckClearDateTime(e, projectSettings))
            .ToList();

        // The list holds both project-level and package-level executions whose ObjectId equals
        // this project's id, minus those that CheckClearDateTime excludes.
        var hasFailedExecutions = failedExecutions.Count > 0;

        if (hasFailedExecutions)
        {
            _logger.LogDebug("Found {FailedExecutionCount} failed executions for project: {ProjectName} in folder: {FolderName} for connection: {ConnectionName}",
                failedExecutions.Count, project.Name, folder.Name, connectionName);
        }

        // Process packages
        foreach (var package in project.Packages)
        {
            try
            {
                var packageResource = new Resource
                {
                    Application = applicationName,
                    ApplicationDescription = fullStateData.Description,
                    CategoryId = package.EntryPoint ? CategoryTypeService.SsisEntryPointPackage.CategoryId : CategoryTypeService.SsisPackage.CategoryId,
                    StatusCode = ResourceStatusCodeDto.Ok,
                    Name = package.Name,
                    Description = package.Description ?? string.Empty
                };

                // Override status if there are failed executions for this package
                if (hasFailedExecutions && failedExecutions.Any(e => string.Equals(e.PackageName, package.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    // An execution counts for this package only when its PackageName equals the
                    // package name, ignoring case. An execution with a null PackageName never
                    // matches, so it marks no package.
                    _logger.LogWarning("Failed executions detected for package: {PackageName} in project: {ProjectName}, folder: {FolderName} for connection: {ConnectionName}",
                        package.Name, project.Name, folder.Name, connectionName);
                    packageResource.StatusCode = ResourceStatusCodeDto.Failure;
                    packageResource.LogText = "Failed executions detected";
                }

                AddOrUpdate(packageResource);

                // Placeholders only ever use the plain package category, so a Timeout placeholder
                // for an entry-point package would stay next to the real entry. Removing it here
                // clears that stale entry.
                if (package.EntryPoint)
                    RemoveUnavailablePlaceholder(applicationName, package.Name, CategoryTypeService.SsisPackage.CategoryId);
            }
            catch (Exception packageEx)
            {
                _logger.LogError(packageEx, "Error processing SSIS package: {PackageName} in project: {ProjectName}, folder: {FolderName} for connection: {ConnectionName}",
                    package.Name, project.Name, folder.Name, connectionName);
            }
        }
    }

    /// <summary>
    /// Each placeholder is stored as Timeout under the project or plain package category, chosen by
    /// IsProject, with the same path format as the project walk. A failing item is logged and
    /// skipped.
    /// </summary>
    private void ProcessUnavailableSpecificResources(SqlServerFullStateData fullStateData, string connectionName, SqlServerSSISData data)
    {
        foreach (var unavailable in data.UnavailableSpecificResources)
        {
            try
            {
                var appName = $"{connectionName}/{unavailable.FolderName}/{unavailable.ProjectName}";
                AddOrUpdate(new Resource
                {
                    Application = appName,
                    ApplicationDescription = fullStateData.Description,
                    CategoryId = unavailable.IsProject ? CategoryTypeService.SsisProject.CategoryId : CategoryTypeService.SsisPackage.CategoryId,
                    StatusCode = ResourceStatusCodeDto.Timeout,
                    Name = unavailable.Name,
                    Description = unavailable.Description ?? string.Empty,
                    LogText = unavailable.LogText
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error rendering unavailable SSIS placeholder: {Name} for connection: {ConnectionName}", unavailable.Name, connectionName);
            }
        }
    }

    /// <summary>
    /// Only Timeout entries are removed, so an Ok entry with the same name and category stays. Name
    /// and application are compared ignoring case.
    /// </summary>
    private void RemoveUnavailablePlaceholder(string applicationName, string resourceName, int categoryId)
    {
        var removed = Resources.RemoveAll(r =>
            r.CategoryId == categoryId &&
            r.StatusCode == ResourceStatusCodeDto.Timeout &&
            string.Equals(r.Name, resourceName, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(r.Application, applicationName, StringComparison.OrdinalIgnoreCase));

        if (removed > 0)
            _logger.LogDebug("Removed plain-category placeholder for entry-point package: {Name} in {Application}", resourceName, applicationName);
    }

    /// <summary>
    /// Removes the named resource under the connection itself and under any of its folder and
    /// project paths, limited to one SSIS category when the message names one.
    /// </summary>
    private void HandleDeletion(SqlServerFullStateData message)
    {
        try
        {
            _logger.LogInformation("Processing deletion request for resource: {ResourceName}, application: {ApplicationName}",
                message.ResourceName, message.ApplicationName);

            var ssisInstanceCategoryId = CategoryTypeService.SsisInstance.CategoryId;
            var ssisProjectCategoryId = CategoryTypeService.SsisProject.CategoryId;
            var ssisPackageCategoryId = CategoryTypeService.SsisPackage.CategoryId;
            var ssisEntryPointPackageCategoryId = CategoryTypeService.SsisEntryPointPackage.CategoryId;
            // The trailing slash keeps prefix matching inside one connection: "Prod/" matches
            // "Prod/ETL/Load" but not "Production/ETL/Load".
            var applicationPrefix = $"{message.ApplicationName}/";

            // Category names are mapped to ids. A name that matches none of the four SSIS
            // categories yields null, and the filter below then accepts all four.
            int? deletionCategoryId = message.ResourceCategoryType switch
            {
                var t when t == CategoryTypeService.SsisInstance.Name => ssisInstanceCategoryId,
                var t when t == CategoryTypeService.SsisProject.Name => ssisProjectCategoryId,
                var t when t == CategoryTypeService.SsisPackage.Name => ssisPackageCategoryId,
                var t when t == CategoryTypeService.SsisEntryPointPackage.Name => ssisEntryPointPackageCategoryId,
                _ => null
            };

            var removedCount = Resources.RemoveAll(r =>
                AgentHelper.Compare(r.Name, message.ResourceName, true) &&
                (r.Application == message.ApplicationName ||
                 r.Application.StartsWith(applicationPrefix, StringComparison.OrdinalIgnoreCase)) &&
                (!deletionCategoryId.HasValue
                    ? r.CategoryId == ssisInstanceCategoryId || r.CategoryId == ssisProjectCategoryId || r.CategoryId == ssisPackageCategoryId || r.CategoryId == ssisEntryPointPackageCategoryId
                    : r.CategoryId == deletionCategoryId.Value));

            _logger.LogDebug("Removed {ResourceCount} SSIS resources for resource: {ResourceName}, category: {CategoryType}, application: {ApplicationName}",
                removedCount, message.ResourceName, message.ResourceCategoryType, message.ApplicationName);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error handling deletion for resource: {ResourceName}, application: {ApplicationName}",
                message.ResourceName, message.ApplicationName);
        }
    }

    /// <summary>
    /// Reads CurrentValue on each call, so changed settings take effect with the next message. It
    /// returns null when Monitoring or Connections is null, when no name matches ignoring case, or
    /// when the lookup throws.
    /// </summary>
    private SqlServerSettings? GetConnectionSettings(string connectionName)
    {
        try
        {
            return _agentSettings.CurrentValue.Monitoring?.Connections?
                .FirstOrDefault(c => string.Equals(c.Name, connectionName, StringComparison.OrdinalIgnoreCase));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error retrieving connection settings for connection: {ConnectionName}", connectionName);
            return null;
        }
    }

    /// <summary>
    /// The existing entry is fetched first only for logging: a log line is written for a new entry
    /// or for a changed status, and a replacement with the same status is not logged.
    /// </summary>
    private void AddOrUpdate(Resource resource)
    {
        try
        {
            var existingResource = Resources.FirstOrDefault(r => string.Equals(r.Name, resource.Name, StringComparison.OrdinalIgnoreCase) &&
                                                                r.CategoryId == resource.CategoryId &&
                                                                string.Equals(r.Application, resource.Application, StringComparison.OrdinalIgnoreCase));

            // This uses the same name, category and application predicate as the lookup above, so
            // the log decision and the replacement agree on which entry is meant.
            Resources.AddOrReplace(resource, r => string.Equals(r.Name, resource.Name, StringComparison.OrdinalIgnoreCase) &&
                                                        r.CategoryId == resource.CategoryId &&
                                                        string.Equals(r.Application, resource.Application, StringComparison.OrdinalIgnoreCase));

            if (existingResource != null)
            {
                if (existingResource.StatusCode != resource.StatusCode)
                {
                    _logger.LogInformation("Updated SSIS resource: {Name} for application: {Application} - Status changed to: {StatusCode}",
                        resource.Name, resource.Application, resource.StatusCode);
                }
            }
            else
            {
                _logger.LogInformation("Added new SSIS resource: {Name} for application: {Application} - Status: {StatusCode}",
                    resource.Name, resource.Application, resource.StatusCode);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error adding or updating SSIS resource: {Name} for application: {Application}",
                resource.Name, resource.Application);
        }
    }

    /// <summary>
    /// Checks if an execution is newer than the resource threshold (project- or package-level ClearDateTime).
    /// If the execution started at or before the configured ClearDateTime, the execution is excluded.
    /// </summary>
    private bool CheckClearDateTime(SSISExecution e, Gallerel.Agent.Database.Settings.Database.SqlServer.SSISProject? projectSettings)
    {
        try
        {
            if (projectSettings == null)
                return true; // keep execution

            // Package-level check first
            if (e.ObjectType == SSISObjectType.Package)
            {
                // Only enabled package settings whose name matches, ignoring case, are used;
                // disabled package settings fall through to the project date.
                var packageSettings = projectSettings.Packages.FirstOrDefault(p => p.Enabled && string.Equals(p.PackageName, e.PackageName, StringComparison.OrdinalIgnoreCase));
                if (packageSettings != null)
                {
                    // A package clear date does not override the project clear date; both apply.
                    // For example, with a package date of 10:00 and a project date of 12:00, an
                    // execution starting at 11:00 passes this check but is excluded below.
                    var packageClearDateTime = packageSettings.GetClearDateTime();
                    if (packageClearDateTime.HasValue && e.StartTime <= packageClearDateTime.Value)
                        return false; // exclude (older or equal)
                }
            }

            // Fallback project-level check
            var projectClearDateTime = projectSettings.GetClearDateTime();
            if (projectClearDateTime.HasValue && e.StartTime <= projectClearDateTime.Value)
                return false; // exclude since execution start time <= cleardatetime

            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error checking clear date/time for SSIS execution, objectType: {ObjectType}, packageName: {PackageName}",
                e.ObjectType, e.PackageName ?? "N/A");
            return true; // Default to including if check fails
        }
    }
}
