/*
 * Defines the SQL monitoring categories twice: as display names in SqlCategoryName and as numeric
 * ids in SqlCategoryId. It also lists the kinds of database file. The two category lists do not
 * match one to one, because the SSIS name has no id and SPECIFICSSIS has no name.
 */
namespace Gallerel.MonitoringAgent.SQL.Models
{
    public static class SqlCategoryName
    {
        public const string BACKUPS = "SQL Backups";
        public const string JOBS = "SQL Jobs";
        public const string SIZECHECKS = "SQL Size Checks";
        public const string STATEMENTS = "SQL Statements";
        private const string SPECIFIC = " - Specific";
        public const string SPECIFICBACKUPS = "SQL Backups - Specific";
        public const string SPECIFICJOBS = "SQL Jobs - Specific";
        public const string SPECIFICSIZECHECKS = "SQL Size Checks - Specific";
        public const string SSIS = "SSIS";
        public const string SSISPROJECT = "SSIS Project";
        public const string SSISPACKAGE = "SSIS Package";
        public const string SSISMASTERPACKAGE = "SSIS Master Package";
        public const string SQL_INSTANCE = "SQL Instance";
        public const string SSIS_INSTANCE = "SSIS Instance";
        private const string AZURE = "Azure - ";
        public const string AZURESQL_SIZECHECKS = "Azure - SQL Size Checks";
        public const string AZURESQL_STATEMENTS = "Azure - SQL Statements";
        private const string POSTGRESQL = "PostgreSQL - ";
        public const string POSTGRESQL_STATEMENTS = "PostgreSQL - SQL Statements";
    }

    /// <summary>
    /// Every value is set explicitly, and the values are not in declaration order (8 to 11 come
    /// after 12 to 15), so reordering the members is harmless, but changing a number changes the id
    /// every caller sees.
    /// </summary>
    public enum SqlCategoryId
    {
        BACKUPS = 1,
        JOBS = 2,
        SIZECHECKS = 3,
        STATEMENTS = 4,
        SPECIFICBACKUPS = 5,
        SPECIFICJOBS = 6,
        SPECIFICSIZECHECKS = 7,
        SSISPACKAGE = 12,
        SSISMASTERPACKAGE = 13,
        SPECIFICSSIS = 14,
        SSISPROJECT = 15,
        SQL_INSTANCE = 8,
        SSIS_INSTANCE = 11,
        AZURESQL_SIZECHECKS = 9,
        AZURESQL_STATEMENTS = 10,
        POSTGRESQL_STATEMENTS = 16
    }

    /// <summary>
    /// These values are implicit: Rows is 0, Log is 1 and Filestream is 2.
    /// </summary>
    public enum DatabaseFileType
    {
        Rows,
        Log,
        Filestream
    }
}
