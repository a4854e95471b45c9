/*
 * Extends the execution record list model with account info, pagination and a modal title. It also
 * adds an optional clear date-time, which stays null unless set.
 */
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi.ApiResult;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.SharedModel;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.ViewModels
{
    public class ExecutionsRecordsDetailsViewModel : ExcutionRecordsViewModel
    {
        public Account AccountInfo { get; set; }

        public PaginationViewModel Pagination { get; set; }

        public string ViewModalTitle { get; set; }

        #region Clear

        public System.DateTimeOffset? ClearDateTime { get; set; }

        #endregion Clear
    }
}
