/*
 * Writes one suspended-instance CSV row in a fixed column order: eleven values from a dynamic item
 * plus the caller's comments and editor, then ends the record.
 */
using CsvHelper;


namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    public partial class InstanceHelper : BaseHelper
    {
        private static void WriteSuspendedInstanceRow(CsvWriter csv, dynamic item, string comments, string lastModifiedBy)
        {
            WriteSanitizedField(csv, item.Suppress);
            WriteSanitizedField(csv, item.ServiceClass);
            // Creation time is written twice, first via ToLocalTime, then as stored.
            WriteSanitizedField(csv, item.CreationDateTime.ToLocalTime());
            WriteSanitizedField(csv, item.CreationDateTime);
            WriteSanitizedField(csv, item.Duration);
            WriteSanitizedField(csv, item.ServiceName);
            WriteSanitizedField(csv, item.ServiceURI);
            WriteSanitizedField(csv, item.ErrorDescription);
            WriteSanitizedField(csv, item.ResumeTryCount);
            WriteSanitizedField(csv, comments);
            WriteSanitizedField(csv, lastModifiedBy);
            WriteSanitizedField(csv, item.InstanceId);
            WriteSanitizedField(csv, item.ErrorCode);
            // Without this, the next call's fields would join this row.
            csv.NextRecord();
        }
    }
}
