/*
 * Holds SQL Server query texts that count catalog rows by name, so a nonzero count means the named
 * object exists.
 */
namespace Gallerel.Plugin.SearchField.Formula.Extractor.Helper;


class Constants
{
    public static class SqlQuery
    {
        public const string ValidateDatabaseExistsQuery = @"
            SELECT COUNT(*) 
            FROM sys.databases 
            WHERE name = @dbName";

        public const string ValidateTableExistsQuery = @"
            SELECT COUNT(*) 
            FROM INFORMATION_SCHEMA.TABLES 
            WHERE TABLE_NAME = @tableName";

        /// <summary>
        /// Filters on table and column name together, so only a column inside the named table
        /// counts.
        /// </summary>
        public const string ValidateColumnExistsQuery = @"
            SELECT COUNT(*) 
            FROM INFORMATION_SCHEMA.COLUMNS 
            WHERE TABLE_NAME = @tableName 
              AND COLUMN_NAME = @columnName";
    
    }
}
