/*
 * Declares an application id plus warning and error limits in megabytes, both general and for the
 * transaction log, with every limit held as a long.
 */
namespace Gallerel.MonitoringAgent.SQL.Models.Settings.Interfaces
{
    public interface ISizeBase
    {
        int ApplicationId {get;set;}
        long ErrorSizeMB {get;set;}
        long TransactionLogErrorSizeMB {get;set;}
        long TransactionLogWarningSizeMB {get;set;}
        long WarningSizeMB {get;set;}
    }
}
