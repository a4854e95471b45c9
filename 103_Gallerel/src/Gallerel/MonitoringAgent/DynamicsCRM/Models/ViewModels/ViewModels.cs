using System;
using System.Collections.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Models.ViewModels
{
    /// <summary>
    /// One run of a workflow or processing step in the history list.
    /// </summary>
    public class WorkflowHistoryRowViewModel
    {
        public int Index { get; set; }
        public Guid Id { get; set; }
        public string OperationState { get; set; }
        public string Status { get; set; }
        public string CreatedOn { get; set; }
        public string CompletedOn { get; set; }
        public ResourceStatusCode StatusCode { get; set; }
        public bool IsCleared { get; set; }
        public string TimeUsed { get; set; }
        public string LogText { get; set; }
        public string ErrorMessage { get; set; }
        public string RegardingObjectName { get; set; }
        public string RegardingObjectId { get; set; }
        public string RegardingEntityType { get; set; }
    }

    /// <summary>
    /// A licensed user and how long ago the last login was.
    /// </summary>
    public class UserInactiveRowViewModel
    {
        public string Username { get; set; }
        public string FullName { get; set; }
        public string CreatedOn { get; set; }
        public string LastLogon { get; set; }
        public ResourceStatusCode StatusCode { get; set; }
        public string Time { get; set; }
        public int? calType { get; set; }
        public int? AccessModeValue { get; set; }
        public bool IsLicensed { get; set; }
    }

    /// <summary>
    /// One user's logins on one day, counted in two-hour slots.
    /// </summary>
    public class UserLoginRowViewModel
    {
        public string SDate { get; set; }
        public DateTime Date { get; set; }
        public string FullName { get; set; }
        public int H00 { get; set; }
        public int H02 { get; set; }
        public int H04 { get; set; }
        public int H06 { get; set; }
        public int H08 { get; set; }
        public int H10 { get; set; }
        public int H12 { get; set; }
        public int H14 { get; set; }
        public int H16 { get; set; }
        public int H18 { get; set; }
        public int H20 { get; set; }
        public int H22 { get; set; }
    }

    /// <summary>
    /// A page of rows for an action's template, with the resource it belongs to.
    /// </summary>
    public class RowsViewModel<T>
    {
        public string Name { get; set; }
        public string ApplicationName { get; set; }
        public List<T> Rows { get; set; }
        public PaginationViewModel Pagination { get; set; }
    }
}
