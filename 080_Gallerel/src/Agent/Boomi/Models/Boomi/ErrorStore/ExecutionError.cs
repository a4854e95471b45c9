namespace Boomi.ErrorStore;

/// <summary>
/// One failed execution as the error list shows it; RowId is the row's key in that list.
/// </summary>
public class ExecutionError
{
    public string RowId { get; set; } = string.Empty;

    public string ExecutionId { get; set; } = string.Empty;

    public string ProcessName { get; set; } = string.Empty;

    public string AtomName { get; set; } = string.Empty;

    public DateTimeOffset ExecutionTime { get; set; }

    public string Message { get; set; } = string.Empty;
}
