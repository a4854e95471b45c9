using Gallerel.Agent.Boomi.Models.Boomi;
using Gallerel.Agent.Boomi.Settings;

namespace Gallerel.Agent.Boomi.Models.ViewModels;

/// <summary>
/// Main view model for process details modal in monitoring system.
/// </summary>
public class ProcessDetailsViewModel
{
    /// <summary>
    /// Process information.
    /// </summary>
    public Process Process { get; set; } = new();
    
    /// <summary>
    /// Folder full path.
    /// </summary>
    public string FolderFullPath { get; set; } = string.Empty;
    
    /// <summary>
    /// Atom information.
    /// </summary>
    public Atom Atom { get; set; } = new();
    
    /// <summary>
    /// Atom environment information.
    /// </summary>
    public BoomiEnvironment Environment { get; set; } = new();
    
    /// <summary>
    /// Process schedule information.
    /// </summary>
    public ProcessSchedule? Schedule { get; set; }
    
    /// <summary>
    /// Schedule status - true if schedule is enabled.
    /// </summary>
    public bool ScheduleStatus { get; set; }
    
    /// <summary>
    /// Failed executions view model.
    /// </summary>
    public ExecutionsRecordsDetailsViewModel FailedExecutionsViewModel { get; set; }
    
    /// <summary>
    /// In-process executions view model.
    /// </summary>
    public ExecutionsRecordsDetailsViewModel InProcessExecutionsViewModel { get; set; }
    
    /// <summary>
    /// Agent settings service for notification channels.
    /// </summary>
    public AgentSettingsModel? SettingsService { get; set; }

    /// <summary>
    /// Account ID for constructing deep links
    /// </summary>
    public string AccountId { get; set; } = string.Empty;

    /// <summary>
    /// Collection of execution records to display
    /// </summary>
    public List<ExecutionRecord>? ProcessExecutionsRecords { get; set; }

    /// <summary>
    /// Schedule status icon class.
    /// </summary>
    public string ScheduleStatusIcon
    {
        // Icon and tooltip both follow ScheduleStatus alone, not whether any schedule entries
        // exist.
        get
        {
            if (ScheduleStatus)
            {
                return "far fa-fw fa-calendar-alt";
            }
            
            return "far fa-fw fa-calendar-times text-danger";
        }
    }

    /// <summary>
    /// Schedule status tooltip text.
    /// </summary>
    public string ScheduleStatusTitle
    {
        get
        {
            if (ScheduleStatus)
            {
                return "Process Schedule is enabled";
            }
            
            return "Process Schedule is disabled";
        }
    }

    /// <summary>
    /// Gets a value indicating whether schedules are available.
    /// </summary>
    public bool HasSchedules => Schedule?.Schedule != null && Schedule.Schedule.Length != 0;

    /// <summary>
    /// List of enabled schedules.
    /// </summary>
    public List<ScheduleItemViewModel> ScheduleItems
    {
        get
        {
            // Returns an empty list rather than null so views can loop over it unchecked; a new
            // list is built on every read.
            if (Schedule?.Schedule == null) return new List<ScheduleItemViewModel>();
            
            // Missing cron-style fields become "*", the same default ScheduleItemViewModel uses.
            return Schedule.Schedule.Select(s => new ScheduleItemViewModel
            {
                Minutes = s.Minutes ?? "*",
                Hours = s.Hours ?? "*",
                DaysOfWeek = s.DaysOfWeek ?? "*",
                DaysOfMonth = s.DaysOfMonth ?? "*",
                Months = s.Months ?? "*",
                Years = s.Years ?? "*"
            }).ToList();
        }
    }

    /// <summary>
    /// Gets a value indicating whether there are failed executions.
    /// </summary>
    public bool HasFailedExecutions => FailedExecutionsViewModel.ExecutionRecords.Count > 0;

    /// <summary>
    /// Gets a value indicating whether there are in-process executions.
    /// </summary>
    public bool HasInProcessExecutions => InProcessExecutionsViewModel.ExecutionRecords.Count > 0;

    /// <summary>
    /// Total count of failed executions.
    /// </summary>
    public int FailedExecutionsTotalCount => FailedExecutionsViewModel.Pagination.TotalNumberOfItemsAvailable;

    /// <summary>
    /// Count of in-process executions.
    /// </summary>
    public int InProcessExecutionsCount => InProcessExecutionsViewModel.ExecutionRecords.Count;

    /// <summary>
    /// Pagination information text for failed executions.
    /// </summary>
    public string FailedExecutionsPaginationInfo => 
        $"{FailedExecutionsViewModel.Pagination.TotalNumberOfItemsAvailable} Failed Execution Records found. " +
        $"Showing {FailedExecutionsViewModel.Pagination.ShowingNumberOfItems} of {FailedExecutionsViewModel.Pagination.TotalNumberOfItemsAvailable} " +
        $"Failed Execution Records on page {FailedExecutionsViewModel.Pagination.Page} of {FailedExecutionsViewModel.Pagination.NumberOfPages}.";

    /// <summary>
    /// Pagination pages for failed executions.
    /// </summary>
    public List<PageItem> PaginationPages => FailedExecutionsViewModel.Pagination.Pages;

    /// <summary>
    /// Mapped failed execution records with display data.
    /// </summary>
    public List<ExecutionRecordItemViewModel> FailedExecutionRecords
    {
        get
        {
            // Numbering starts at 1 and restarts on every page because it uses the position within
            // the current page's records. Each read builds new item objects.
            return FailedExecutionsViewModel.ExecutionRecords.Select((record, index) => 
                new ExecutionRecordItemViewModel(record, AccountId, index + 1)).ToList();
        }
    }

    /// <summary>
    /// Mapped in-process execution records with display data.
    /// </summary>
    public List<ExecutionRecordItemViewModel> InProcessExecutionRecords
    {
        get
        {
            return InProcessExecutionsViewModel.ExecutionRecords.Select((record, index) => 
                new ExecutionRecordItemViewModel(record, AccountId, index + 1)).ToList();
        }
    }

    /// <summary>
    /// Environment name for display in modal.
    /// </summary>
    public string EnvironmentName => Environment?.Name ?? string.Empty;

    /// <summary>
    /// Gets or sets the process name for class compatibility.
    /// </summary>
    public string ProcessName { get => Process.Name; set => Process.Name = value; }
    
    /// <summary>
    /// Gets or sets the process ID for class compatibility.
    /// </summary>
    public string ProcessId 
    { 
        // Ids are stored as Guid, so the string form read back is the Guid's standard format and
        // may not match the text originally set.
        get => Process.Id.ToString(); 
        set 
        {
            // Text that does not parse as a Guid is ignored, and the previous Id is kept.
            if (Guid.TryParse(value, out var guid))
                Process.Id = guid;
        } 
    }
    
    /// <summary>
    /// Gets or sets the atom ID for class compatibility.
    /// </summary>
    public string AtomId 
    { 
        get => Atom.Id.ToString(); 
        set 
        {
            // As with ProcessId, text that does not parse is ignored and the Atom keeps its
            // previous Id.
            if (Guid.TryParse(value, out var guid))
                Atom.Id = guid;
        } 
    }
    
    /// <summary>
    /// Gets or sets the atom name for class compatibility.
    /// </summary>
    public string AtomName { get => Atom.Name; set => Atom.Name = value ?? string.Empty; }
    
    /// <summary>
    /// Gets or sets the schedule ID for class compatibility.
    /// </summary>
    public string? ScheduleId 
    { 
        get => Schedule?.Id; 
        set 
        {
            // A schedule object is created only for a non-empty id; setting null or empty while no
            // schedule exists leaves Schedule null.
            if (Schedule == null && !string.IsNullOrEmpty(value))
            {
                Schedule = new ProcessSchedule { Id = value };
            }
            else if (Schedule != null)
            {
                // An existing schedule takes any value, including null, so it is kept but loses
                // its id.
                Schedule.Id = value;
            }
        } 
    }
    
    /// <summary>
    /// Gets or sets the schedule enabled status for class compatibility.
    /// </summary>
    public bool ScheduleEnabled { get => ScheduleStatus; set => ScheduleStatus = value; }

    public ProcessDetailsViewModel()
    {
        // Both execution models are created here because HasFailedExecutions and the related
        // members dereference them without null checks.
        FailedExecutionsViewModel = new ExecutionsRecordsDetailsViewModel();
        InProcessExecutionsViewModel = new ExecutionsRecordsDetailsViewModel();
    }
}

/// <summary>
/// Schedule item view model for display.
/// </summary>
public class ScheduleItemViewModel
{
    public string Minutes { get; set; } = "*";
    public string Hours { get; set; } = "*";
    public string DaysOfWeek { get; set; } = "*";
    public string DaysOfMonth { get; set; } = "*";
    public string Months { get; set; } = "*";
    public string Years { get; set; } = "*";
}

/// <summary>
/// Execution record item view model for display in tables.
/// </summary>
public class ExecutionRecordItemViewModel
{
    public ExecutionRecordItemViewModel() { }
    
    public ExecutionRecordItemViewModel(ExecutionRecord record, string accountId, int index)
    {
        Index = index;
        ExecutionId = record.ExecutionId ?? string.Empty;
        Status = record.Status ?? string.Empty;
        ProcessName = record.ProcessName ?? string.Empty;
        AtomName = record.AtomName ?? string.Empty;
        Message = record.Message ?? string.Empty;
        ExecutionFullFolderPath = record.ExecutionFullFolderPath ?? string.Empty;
        // The local time uses the record's own offset, while the second string converts it to UTC,
        // so the two differ by that offset.
        ExecutionTime = record.ExecutionTime.ToString("yyyy-MM-dd HH:mm:ss");
        ExecutionTimeUtc = record.ExecutionTime.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss") + " UTC";
        // The hh format wraps at 24 hours, so a run of 25 hours shows as 01:00:00.000.
        ExecutionDuration = record.ExecutionElapsedTime.ToString(@"hh\:mm\:ss\.fff");
        AccountId = accountId;
        InboundDocumentCount = record.InboundDocumentCount;
        OutboundDocumentCount = record.OutboundDocumentCount;
        InboundErrorDocumentCount = record.InboundErrorDocumentCount;
    }

    public int Index { get; set; }
    public string ExecutionId { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public string ProcessName { get; set; } = string.Empty;
    public string AtomName { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public string ExecutionFullFolderPath { get; set; } = string.Empty;
    public string ExecutionTime { get; set; } = string.Empty;
    public string ExecutionTimeUtc { get; set; } = string.Empty;
    public string ExecutionDuration { get; set; } = string.Empty;
    public string AccountId { get; set; } = string.Empty;
    public long InboundDocumentCount { get; set; }
    public long OutboundDocumentCount { get; set; }
    public long InboundErrorDocumentCount { get; set; }

    /// <summary>
    /// Status icon class
    /// </summary>
    public string StatusIconClass => Status switch
    {
        "ERROR" => "fa-times-circle text-danger",
        "SUCCESS" => "fa-check-circle text-success",
        _ => "fa-spinner fa-spin"
    };

    /// <summary>
    /// Gets a value indicating whether this execution is an error
    /// </summary>
    public bool IsError => Status == "ERROR";

    /// <summary>
    /// Gets the Boomi Platform URL for this execution record
    /// </summary>
    public string BoomiPlatformUrl => 
        $"https://platform.boomi.com/AtomSphere.html#reporting;accountId={AccountId};executionId={ExecutionId}";
}
