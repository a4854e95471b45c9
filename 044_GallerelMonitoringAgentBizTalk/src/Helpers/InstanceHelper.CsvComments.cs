/*
 * Fills the caller's builder with one numbered, tab-separated line per comment and returns the
 * first comment's author, so the caller gets both the text and the author from one call.
 */
using Gallerel.Libraries.Models.Generic;
using Microsoft.BizTalk.Operations;
using System;
using System.Linq;
using System.Text;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    public partial class InstanceHelper : BaseHelper
    {
        /// <summary>
        /// Both item and subItem are dynamic, so a missing property throws at runtime rather than
        /// failing to compile.
        /// </summary>
        private static string FormatCommentsForSuspendedInstance(dynamic item, StringBuilder sb)
        {
            // Clearing first leaves only this call's lines in the reused builder.
            sb.Clear();
            // Stays null when there are no comments, leaving the builder empty.
            string someComments = null;

            if (item.Comments != null && item.Comments.Count > 0)
            {
                int counter = 0;
                foreach (dynamic subItem in item.Comments)
                {
                    // Numbering starts at 1, so the first comment gets "#1".
                    counter++;
                    DateTime created = subItem.Created.LocalDateTime;

                    sb.Append("#").Append(counter).Append("\t")
                        .Append(subItem.Text) // Comments text
                        .Append("\t") // The data is tab-separated
                        .Append(subItem.CreatedBy) // Created_BY
                        .Append("\t")
                        .Append(created.ToString("yyyy-MM-dd HH:mm:ss")) // Timestamp
                        .Append("\t")
                        .Append(subItem.CreatedFormatted)
                        .AppendLine();
                }

                // Index 0 is the same comment that was written as "#1".
                someComments = item.Comments[0].CreatedBy;
            }

            return someComments;
        }
    }
}
