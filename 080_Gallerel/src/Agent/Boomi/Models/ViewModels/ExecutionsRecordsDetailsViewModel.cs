/*
 * Carries one listing of execution records with its paging state and optional account and
 * settings; ProcessDetailsViewModel reads its records and paging for its failed and in-process
 * tables.
 */
using System.Collections.Generic;
using Gallerel.Agent.Boomi.Models.Boomi;
using Gallerel.Agent.Boomi.Settings;

namespace Gallerel.Agent.Boomi.Models.ViewModels;

public class ExecutionsRecordsDetailsViewModel
{
    public string ViewModalTitle { get; set; } = string.Empty;
    public List<ExecutionRecord> ExecutionRecords { get; set; } = new();
    public Account? AccountInfo { get; set; }
    /// <summary>
    /// An untouched default reports zero pages and no page links.
    /// </summary>
    public PaginationViewModel Pagination { get; set; } = new();
    public DateTimeOffset? ClearDateTime { get; set; }
    public AgentSettingsModel? SettingsService { get; set; }
}
