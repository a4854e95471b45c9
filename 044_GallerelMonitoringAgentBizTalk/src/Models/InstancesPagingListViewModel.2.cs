namespace Gallerel.MonitoringAgent.BizTalk.Models
{
    using System.Collections.Generic;
    using Libraries.Models.Generic.Mustache.ViewModels;
    using Settings.Base;

    /// <summary>
    ///     Used on Suspende Instance page.
    /// </summary>
    public class InstancesPagingListViewModel
    {
        /// <summary>
        /// Instances starts as an empty list so pages with no data can still be shown.
        /// </summary>
        public InstancesPagingListViewModel()
        {
            Instances = new List<ServiceInstance>();
        }

        /// <summary>
        ///     Application to be displayed, NULL == all
        /// </summary>
        public string ApplicationName { get; set; }

        /// <summary>
        /// These are set only from inside this assembly.
        /// </summary>
        public string CategoryName { get; internal set; }
        public string GroupName { get; internal set; }

        /// <summary>
        ///     All instances injected...
        /// </summary>
        public List<ServiceInstance> Instances { get; set; }

        public CountAndTimeSpanThreshold InstancesThreshold { get; internal set; }

        /// <summary>
        ///     Paging Information
        /// </summary>
        public PaginationViewModel Pagination { get; set; }

        /// <summary>
        ///     Title to be used
        /// </summary>
        public string Title { get; set; }
    }
}
