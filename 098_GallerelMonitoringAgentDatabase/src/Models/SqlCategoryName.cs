/*
 * Holds display names for the categories as public constants. C# copies const values into the code
 * that uses them at compile time, so changing one of these strings requires rebuilding that code.
 * Text that matches against these names must match exactly, including spaces and the "Azure - "
 * and "PostgreSQL - " forms.
 */
namespace Gallerel.MonitoringAgent.Database.Models
{
    public static class SqlCategoryName
    {
        public const string SQLSERVERAGENT    = "SQL Server Agent";
        public const string BACKUPS           = "SQL Backups";
        public const string JOBS              = "SQL Jobs";
        public const string SIZECHECKS        = "SQL Size Checks";
        public const string STATEMENTS        = "SQL Statements";
        public const string LOCKS             = "SQL Locks";
        /// <summary>
        /// SSIS has a name here but no same-named member in SqlCategoryId, and SPECIFICSSIS there
        /// has no name here.
        /// </summary>
        public const string SSIS              = "SSIS";
        public const string SSISPROJECT       = "SSIS Project";
        public const string SSISPACKAGE       = "SSIS Package";
        public const string SSISMASTERPACKAGE = "SSIS Master Package";
        public const string SQL_INSTANCE      = "SQL Instance";
        public const string SSIS_INSTANCE     = "SSIS Instance";
        private const string AZURE            = "Azure - ";
        public const string AZURESQL_SIZECHECKS  = "Azure - SQL Size Checks";
        public const string AZURESQL_STATEMENTS  = "Azure - SQL Statements";
        private const string POSTGRESQL          = "PostgreSQL - ";
        public const string POSTGRESQL_STATEMENTS = "PostgreSQL - SQL Statements";
    }
}
