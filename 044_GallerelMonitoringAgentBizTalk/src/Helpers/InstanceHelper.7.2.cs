/*
 * Writes each comment of a suspended instance into the caller's StringBuilder as one tab-separated
 * line, and returns the first comment's CreatedBy value.
 */
using System;
using System.Text;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers;

public partial class InstanceHelper : BaseHelper
{
    private static string FormatCommentsForSuspendedInstance(dynamic item, StringBuilder sb)
    {
        // Clearing first lets callers reuse one builder across instances.
        sb.Clear();

        string suspendedErrorDescription = null;

        // With null or no comments, the builder stays empty and null is returned.
        if (item.Comments != null && item.Comments.Count > 0)
        {
            int count = 0;
            foreach (var comment in item.Comments)
            {
                count++;

                DateTime created = comment.Created.LocalDateTime;
                // Numbering starts at #1; the creation time is converted to local time.
                sb.Append("#").Append(count).Append("\t").Append(comment.Text).Append("\t").Append(comment.CreatedBy).Append("\t").Append(created.ToString("yyyy-MM-dd HH:mm:ss")).Append("\t").Append(comment.CreatedFormatted).AppendLine();
            }

            suspendedErrorDescription = item.Comments[0].CreatedBy;
        }

        return suspendedErrorDescription;
    }
}
