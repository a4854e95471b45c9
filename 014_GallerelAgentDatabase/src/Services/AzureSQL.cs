/*
 * Supplies the storage query that the helper service runs through Dapper. Its column aliases must
 * match the property names of AzureDatabaseSize so that a row maps onto that class, and it takes
 * one parameter, @DatabaseName, which is used to read the maximum size.
 */
namespace Gallerel.Agent.Database.Services
{
    /// <summary>
    /// SQL Queries for Azure SQL Databases.
    /// Note: Azure SQL Database has some differences from on-premises SQL Server:
    /// - No default data/log file locations
    /// - Must use master database for certain system queries
    /// - Provides DATABASEPROPERTYEX to get database size information.
    /// </summary>
    internal static class AzureSQL
    {
        /// <summary>
        /// Return the Database and its Size in MB - Azure SQL Database version.
        /// </summary>
        public static string GetDatabaseSize
        {
            get
            {
                // FILEPROPERTY SpaceUsed and size both count 8 KB pages, so dividing by 128.0
                // gives MB: 1000 pages is 7.8125, and CEILING rounds that up to 8. MaxSizeInBytes
                // divided by 1048576 also gives MB, and HAVING ROWS keeps only data files, which
                // leaves log files out.
                return @"SELECT 
(SELECT [name] AS [DatabaseName] FROM [sys].[databases] WHERE [name] <> 'master') AS [Name],
CAST(CEILING(SUM(CAST(FILEPROPERTY([name], 'SpaceUsed') AS INT) / 128.0)) AS INT) AS [UsedSpace],
CAST(CEILING(SUM([size] / 128.0)) AS INT) AS [AllocatedSpace],
CAST(CEILING((SELECT CONVERT(BIGINT, DATABASEPROPERTYEX(@DatabaseName, 'MaxSizeInBytes')) / 1048576)) AS BIGINT) AS [MaximumStorageSize]
FROM [sys].[database_files]
GROUP BY [type_desc]
HAVING [type_desc] = 'ROWS'";
            }
        }
    }
}
