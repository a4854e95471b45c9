/*
 * Reads SSIS data through Dapper: failed executions, folders, projects, packages, and a combined
 * folder, project and package tree. Each method opens its own connection with GetSqlConnection and
 * disposes it before returning, so calls share no state. The SQL comes from the SSIS statement set
 * or from named .sql files loaded through SqlSourceHelper.
 */
using Gallerel.MonitoringAgent.Database.Helpers;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Gallerel.MonitoringAgent.Database.Models.SSIS;
using Microsoft.Data.SqlClient;

namespace Gallerel.MonitoringAgent.Database.DAL
{
    /// <summary>
    /// SSISDB specific data access with connectionstring.
    /// </summary>
    /// <seealso cref="Gallerel.MonitoringAgent.Database.DAL.CommandsAndStatements" />
    public class SSISDBDataAccess : CommandsAndStatements
    {
        public SSISDBDataAccess(string connectionString) : base(connectionString)
        {
        }

        /// <summary>
        /// Gets the failed executions.
        /// </summary>
        /// <returns></returns>
        public List<Execution> GetFailedExecutions()
        {
            using (var conn = this.GetSqlConnection())
            {
                // ToList materialises the rows while the connection is still open, before the
                // using block disposes it.
                var result = conn.Query<Execution>(SSIS.ListFailedExecutions, commandType: CommandType.Text).ToList();

                return result;
            }
        }

        /// <summary>
        /// Gets the folders.
        /// </summary>
        /// <returns></returns>
        internal List<Folder> GetFolders()
        {
            using (var conn = this.GetSqlConnection())
            {
                // The statement is looked up by file name at call time, not held in a constant.
                var sql = SqlSourceHelper.GetSqlStatement("SSIS_GetFolders.sql");

                var result = conn.Query<Folder>(sql, commandType: CommandType.Text).ToList();

                return result;
            }
        }

        /// <summary>
        /// Gets the projects.
        /// </summary>
        /// <returns></returns>
        internal List<Project> GetProjects()
        {
            using (var conn = this.GetSqlConnection())
            {
                var sql = SqlSourceHelper.GetSqlStatement("SSIS_GetProjects.sql");

                var result = conn.Query<Project>(sql, commandType: CommandType.Text).ToList();

                return result;
            }
        }

        /// <summary>
        /// Gets all paths.
        /// </summary>
        /// <returns></returns>
        internal List<Folder> GetAllPaths()
        {
            var result = new List<Folder>();
            // These trackers let one pass over a flat joined result set group consecutive rows
            // into a tree. Rows of one folder, and of one project, must arrive next to each other,
            // or the same folder or project is added twice.
            var currentFolder = (Folder)null;
            var currentProject = (Project)null;

            using (var conn = this.GetSqlConnection())
            {
                var sql = SqlSourceHelper.GetSqlStatement("SSIS_GetAllPaths.sql");

                // The mapped sequence Dapper returns is discarded; the tree is built in the
                // callback's closure. Since the query is buffered, every callback runs before the
                // connection is disposed.
                conn.Query<Folder, Project, Package, Folder>(sql, (folder, project, package) =>
                {
                    // A new folder starts only when FolderId changes. For example, rows
                    // (F1,P1,K1), (F1,P1,K2), (F1,P2,null) give one folder with two projects, and
                    // P1 holds two packages.
                    if (currentFolder == null || currentFolder.FolderId != folder.FolderId)
                    {
                        currentFolder = folder;
                        result.Add(currentFolder);
                    }


                    // Dapper passes null for a split part whose columns are null, so a folder with
                    // no projects still gets listed.
                    if (project != null)
                    {
                        if (currentProject == null || currentProject.ProjectId != project.ProjectId)
                        {
                            currentProject = project;

                            currentFolder.Projects.Add(currentProject);
                        }

                        if (package != null)
                        {
                            currentProject.Packages.Add(package);
                        }
                    }

                    return folder;
                }, splitOn: "ProjectId,PackageId", commandType: CommandType.Text);
            }

            return result;
        }

        /// <summary>
        /// Gets the packages.
        /// </summary>
        /// <returns></returns>
        internal List<Gallerel.MonitoringAgent.Database.Models.SSIS.Package> GetPackages()
        {
            using (var conn = this.GetSqlConnection())
            {
                var sql = SqlSourceHelper.GetSqlStatement("SSIS_GetPackages.sql");

                var result = conn.Query<Gallerel.MonitoringAgent.Database.Models.SSIS.Package>(sql, commandType: CommandType.Text).ToList();

                return result;
            }
        }
    }
}
