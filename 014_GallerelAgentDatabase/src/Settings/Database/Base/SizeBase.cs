/*
 * Shared base for warning and error megabyte limits on data and transaction log size.
 */
namespace Gallerel.Agent.Database.Settings.Database.Base;

public abstract class SizeBase
{
    public long WarningSizeMB { get; set; }
    public long ErrorSizeMB { get; set; }
    public long TransactionLogWarningSizeMB { get; set; }
    public long TransactionLogErrorSizeMB { get; set; }
}
