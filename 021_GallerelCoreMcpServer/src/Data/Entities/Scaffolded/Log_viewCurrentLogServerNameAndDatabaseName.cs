using Microsoft.EntityFrameworkCore;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Row of the view naming the current log server and database.
/// </summary>
[Keyless]
public class Log_viewCurrentLogServerNameAndDatabaseName
{
    public string? LogServerName { get; set; }
}
