/*
 * Writes one CSV record per suspended instance, passing each value through WriteSanitizedField in
 * a fixed column order before closing the record.
 */
using CsvHelper;
using Microsoft.BizTalk.ExplorerOM;
using Microsoft.BizTalk.Operations;
using Gallerel.Libraries.Models;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    public partial class InstanceHelper : BaseHelper
    {
        /// <summary>
        /// Since item is dynamic, each member binds at runtime, so a missing property throws there
        /// rather than at compile time.
        /// </summary>
        private static void WriteSuspendedInstanceRow(CsvWriter csv, dynamic item, string comments, string lastModifiedBy)
        {
            WriteSanitizedField(csv, item.Suppress);
            WriteSanitizedField(csv, item.ServiceClass);
            // Creation time goes out twice: converted to the host's local zone, then as stored.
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
            // Ends the row so the next instance's fields start a new one.
            csv.EndRecord();
        }
    }
}
