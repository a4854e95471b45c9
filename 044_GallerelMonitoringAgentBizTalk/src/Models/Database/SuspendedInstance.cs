/*
 * Flattens a BizTalk MessageBoxServiceInstance into a suspended-instance record. The constructor
 * adds the interchange and activity ids that the caller supplies and classifies the service
 * against a list of known services. It also repairs implausibly early timestamps, fills
 * placeholders for a missing application name and error text, and logs each timestamp change
 * through one shared static logger. The constructor does not set the comment and status fields,
 * and CommentsIcon and CommentsCount are derived from those fields.
 */
using log4net;
using Microsoft.BizTalk.ExplorerOM;
using Microsoft.BizTalk.Operations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.MonitoringAgent.BizTalk.Models.Database
{
    public class SuspendedInstance
    {
        public SuspendedInstance() { }

        public SuspendedInstance(MessageBoxServiceInstance instance, List<Models.BizTalkService> services, Guid localInterchangeId, Guid activityInstanceId)
        {
            this.SuspendedInstanceId = instance.ID;
            this.LocalInterchangeId = localInterchangeId;
            this.ActivityIdentity = activityInstanceId;
            this.SuspendedInstanceType = instance.InstanceStatus;
            this.Class = instance.Class;
            this.CreationTime = instance.CreationTime;

            // After this line SuspendTime always holds a value, so the nullable comparison below
            // performs a real check.
            this.SuspendTime = new DateTimeOffset?(instance.SuspendTime);

            // CreationTime is clamped first so that the SuspendTime fallback uses the repaired
            // value. For example, if both times fall before the threshold, both end up equal to
            // the threshold.
            DateTimeOffset lowerThreeshold = new DateTimeOffset(1990, 1, 1, 0, 0, 0, TimeSpan.Zero);

            if (CreationTime < lowerThreeshold)
            {
                _log.Warn(string.Format("Changed Created time for instance ID: {0} from {1} to {2}", instance.ID, CreationTime, lowerThreeshold));
                CreationTime = lowerThreeshold;
            }

            if (SuspendTime < lowerThreeshold)
            {
                // The message reports CreationTime as the new value, and by this point
                // CreationTime has already been clamped.
                _log.Warn(string.Format("Changed Suspended time for instance ID: {0} from {1} to {2} (CreationTime)", instance.ID, SuspendTime, CreationTime));

                SuspendTime = CreationTime;
            }

            // Null, empty or whitespace-only application names become N/A.
            if (string.IsNullOrWhiteSpace(instance.Application))
            {
                this.Application = "N/A";
            }
            else
            {
                this.Application = instance.Application;
            }

            this.ServiceType = SuspendedInstanceServiceType.Unknown;

            // Matches on the service type id. With duplicates the first match wins, and with no
            // match ServiceName stays null and ServiceType stays Unknown.
            var service = services.FirstOrDefault(bs => bs.Id == instance.ServiceTypeID);

            if (service != null)
            {
                // The instance's own service type text is the default name, and only
                // orchestrations replace it with the matched service's Name. Categories other than
                // the three checked keep this name but stay Unknown.
                this.ServiceName = instance.ServiceType;

                if (service.Type == BizTalkCategories.Orchestration)
                {
                    this.ServiceType = SuspendedInstanceServiceType.Orchestration;
                    this.ServiceName = service.Name;
                }
                else if (service.Type == BizTalkCategories.ReceivePort)
                {
                    this.ServiceType = SuspendedInstanceServiceType.ReceivePort;
                }
                else if (service.Type == BizTalkCategories.SendPort)
                {
                    this.ServiceType = SuspendedInstanceServiceType.SendPort;
                }
            }

            this.ServiceURI = instance.URI;
            this.ErrorCode = instance.ErrorCode;
            // A null description becomes empty, while ErrorCode is copied unchanged.
            this.ErrorDescription = instance.ErrorDescription ?? string.Empty;
        }

        public Guid SuspendedInstanceId { get; set; }

        public Guid LocalInterchangeId { get; set; }

        public Guid ActivityIdentity { get; set; }

        public InstanceStatus SuspendedInstanceType { get; set; }

        public ServiceClass Class { get; set; }

        public DateTimeOffset CreationTime { get; set; }
        public DateTimeOffset? SuspendTime { get; set; }
        public DateTimeOffset? EndTime { get; set; }

        public string Application { get; set; }

        public SuspendedInstanceServiceType ServiceType { get; set; }
        public string ServiceName { get; set; }
        public string ServiceURI { get; set; }

        public string ErrorCode { get; set; }
        public string ErrorDescription { get; set; }


        public bool IsTerminated { get; set; }

        public int ResumeTryCount { get; set; }

        public string LastManagedBy { get; set; }

        public bool Suppress { get; set; }

        public bool HasComments { get; set; }

        /// <summary>
        /// Returns ready-made HTML markup for an icon element rather than a CSS class, or an empty
        /// string when there are no comments.
        /// </summary>
        public string CommentsIcon
        {
            get
            {
                if (HasComments)
                {
                    return "<i class=\"far fa-fw fa-comment\"></i>";
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        //Get specific comments
        public List<Comment> Comments { get; set; }

        //Get number of comments
        public int CommentsCount
        {
            // A null Comments list counts as zero instead of throwing.
            get
            {
                if (this.Comments == null)
                {
                    return 0;
                }
                return this.Comments.Count();
            }
        }

        private static readonly ILog _log = LogManager.GetLogger("Gallerel Monitoring Agent - BizTalk (Suspended Instance)");
    }
}
