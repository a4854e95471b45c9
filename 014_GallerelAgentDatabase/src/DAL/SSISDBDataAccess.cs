using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using LazyCache;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.Database.Services;
using Microsoft.Data.SqlClient;



namespace Gallerel.Agent.Database.DAL;

/// <summary>
/// Class that will handle the data access for the Adapter for SSISDB.
/// </summary>
public class SSISDBDataAccess : CommandsAndStatements
{
    private readonly ILogger<SSISDBDataAccess> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="SSISDBDataAccess" /> class.
    /// </summary>
    /// <param name="connectionString">connectionString for the database.</param>
    public SSISDBDataAccess(string connectionString) : base(connectionString)
    {
    }

    /// <summary>
    /// For testing purposes.
    /// </summary>
    /// <param name="logger">ILogger.</param>
    public SSISDBDataAccess(ILogger<SSISDBDataAccess> logger)
        : base(string.Empty)
    {
        this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    private SqlConnection GetSqlConnection(string connectionString)
    {
        // With no string given, the default connection is used.
        if (string.IsNullOrEmpty(connectionString))
        {
            return GetSqlConnection();
        }
        else
        { 
            // The connection is opened here and returned open, and the caller owns and disposes
            // it.
            SqlConnection sqlConnection = new SqlConnection(connectionString);
            sqlConnection.Open();
            return sqlConnection;
        }
    }

    /// <summary>
    /// Get all failed executions of SSIS packages.
    /// </summary>
    /// <param name="connectionString">Connection string for SSISDB database</param>
    public List<SSISExecution> GetFailedExecutions(string connectionString)
    {
        using (var conn = GetSqlConnection(connectionString))
        {
            return conn.Query<SSISExecution>(SSIS.ListFailedExecutions, commandType: CommandType.Text).ToList();
        }
    }

    /// <summary>
    ///  Get failed executions of SSIS packages.
    /// </summary>
    public List<SSISExecution> GetFailedExecutions()
    {
       return GetFailedExecutions(base.connectionString); 
    }

    /// <summary>
    /// Get all paths and projects in the SSISDB catalog.
    /// </summary>
    /// <param name="connectionString">Connection string for SSISDB database</param>
    public List<SSISFolder> GetAllPaths(string connectionString)
    {
        var result = new List<SSISFolder>();
        SSISFolder? currentFolder = null;
        SSISProjectInfo? currentProject = null;

        // Folders and projects are grouped by comparing each row only with the previous one, so
        // rows must come back ordered by folder, then project. If a folder's rows are not
        // adjacent, it is added twice.
        using (var conn = GetSqlConnection(connectionString))
        {
            // Use multi-mapping to map joined results to each class
            conn.Query<SSISFolder, SSISProjectInfo, SSISPackageInfo, SSISFolder>(SSIS.GetAllPaths, (folder, project, package) =>
            {
                // If new folder
                if (currentFolder == null || currentFolder.FolderId != folder.FolderId)
                {
                    currentFolder = folder;
                    result.Add(currentFolder);
                }

                // Handle project and package, if present
                if (project != null)
                {
                    // If project is new
                    if (currentProject == null || currentProject.ProjectId != project.ProjectId)
                    {
                        // The project is checked only by its own ID, not the folder's, so rows are
                        // assumed ordered so that one project does not span two folders.
                        currentProject = project;
                        currentFolder.Projects.Add(currentProject);
                    }
                    // Add package if present
                    if (package != null)
                    {
                        currentProject.Packages.Add(package);
                    }
                }

                // The mapped result is discarded; the tree is built through result instead.
                return folder;
            }, splitOn: "ProjectId,PackageId", commandType: CommandType.Text);
        }
        return result;
    }

    /// <summary>
    /// Get all paths and projects in the SSISDB catalog.
    /// </summary>
    internal List<SSISFolder> GetAllPaths()
    {
        return GetAllPaths(base.connectionString);
    }
}
