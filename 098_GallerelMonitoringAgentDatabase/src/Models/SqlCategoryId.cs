/*
 * Numbers the categories: BACKUPS 1 through SQLSERVERAGENT 6 count up, SSISPACKAGE 12 through
 * SPECIFICSSIS 14 likewise, the rest are explicit, and none is 7.
 */
namespace Gallerel.MonitoringAgent.Database.Models
{
    public enum SqlCategoryId
    {

        BACKUPS = 1,
        JOBS,
        SIZECHECKS,
        STATEMENTS,
        LOCKS,
        SQLSERVERAGENT,
        SSISPACKAGE = 12,
        SSISMASTERPACKAGE,
        SPECIFICSSIS,
        SSISPROJECT = 15,
        SQL_INSTANCE = 8,
        SSIS_INSTANCE = 11,
        AZURESQL_SIZECHECKS = 9,
        AZURESQL_STATEMENTS = 10,
        POSTGRESQL_STATEMENTS = 16
    }
}
