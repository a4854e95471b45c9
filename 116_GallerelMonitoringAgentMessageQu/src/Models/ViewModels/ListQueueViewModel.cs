using System;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.ViewModels
{
    /// <summary>
    /// Class ListQueueViewModel.
    /// </summary>
    public class ListQueueViewModel
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the time span title.
        /// </summary>
        /// <value>The title.</value>
        public DateTimeOffset LastAccessedAtDateTime { get; set; }

        /// <summary>
        /// Gets or sets the last accessed at UTC.
        /// </summary>
        /// <value>The last accessed at UTC.</value>
        public string LastAccessedAt
        {
            get
            {
                // DateTimeOffset is a struct, so the null test never matches; an unset value is
                // detected by MinValue.
                if (this.LastAccessedAtDateTime == null || this.LastAccessedAtDateTime.DateTime == DateTime.MinValue)
                {
                    return "";
                }

                // Uses the current culture's default format, unlike LastAccessedAtUTC.
                return this.LastAccessedAtDateTime.ToString();
            }
        }

        /// <summary>
        /// Gets or sets the last accessed at UTC.
        /// </summary>
        /// <value>The last accessed at UTC.</value>
        public string LastAccessedAtUTC
        {
            get
            {
                if (this.LastAccessedAtDateTime.DateTime == DateTime.MinValue)
                {
                    return "";
                }

                // "u" gives a sortable universal form such as 2020-01-02 03:04:05Z.
                return this.LastAccessedAtDateTime.ToString("u");
            }
        }

        /// <summary>
        /// Gets or sets the link to Azure Portal.
        /// </summary>
        /// <value>The link to azure portal.</value>
        public string LinkToAzurePortal { get; set; }
    }
}
