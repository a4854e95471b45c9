/*
 * Defines the fixed set of monitoring categories as preset CategoryDto objects and hands them out
 * through GetCategories. The sixteen database categories are static, so every caller sees the same
 * objects. The AI diagnostics category is held per service instance. Ids run 1 to 16 for the
 * database categories and 100 for AI diagnostics, and each category appears once in the returned
 * list.
 */
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Database.Services;

/// <summary>
/// The categories this agent reports. A name is also the category part of the action templates
/// (Templates/&lt;Name&gt;_&lt;Action&gt;.html), so names must match them.
/// </summary>
public class CategoryTypeService : ICategoryTypeService
{
    /// <summary>
    /// Each static property is built once by its initializer and returns that same object on every
    /// read. The ids here run 1 to 16 in declaration order with no gaps, and no two categories
    /// share an id or a name.
    /// </summary>
    public static CategoryDto SqlServerInstance { get; } = new() { CategoryId = 1, Name = "SQL Instance", Description = "SQL Server instance availability" };
    public static CategoryDto SqlServerSizeChecks { get; } = new() { CategoryId = 2, Name = "SQL Size Checks", Description = "SQL Server database and transaction log sizes" };
    public static CategoryDto SqlServerBackups { get; } = new() { CategoryId = 3, Name = "SQL Backups", Description = "SQL Server database backups" };
    public static CategoryDto SqlServerAgent { get; } = new() { CategoryId = 4, Name = "SQL Server Agent", Description = "SQL Server Agent service" };
    public static CategoryDto SqlServerBlocking { get; } = new() { CategoryId = 5, Name = "SQL Blocking", Description = "SQL Server locks and blocking processes" };
    /// <summary>
    /// Another name for the blocking category: it returns the very object of SqlServerBlocking, id
    /// 5. It is not a separate category, so it is not listed again in GetCategories.
    /// </summary>
    public static CategoryDto SqlServerLocks => SqlServerBlocking;
    public static CategoryDto SqlServerJobs { get; } = new() { CategoryId = 6, Name = "SQL Jobs", Description = "SQL Server Agent jobs" };
    public static CategoryDto SqlServerStatements { get; } = new() { CategoryId = 7, Name = "SQL Statements", Description = "Custom SQL Server statements" };
    public static CategoryDto SsisInstance { get; } = new() { CategoryId = 8, Name = "SSIS Instance", Description = "SQL Server Integration Services catalog" };
    public static CategoryDto SsisProject { get; } = new() { CategoryId = 9, Name = "SSIS Project", Description = "SSIS projects" };
    public static CategoryDto SsisPackage { get; } = new() { CategoryId = 10, Name = "SSIS Package", Description = "SSIS packages" };
    public static CategoryDto SsisEntryPointPackage { get; } = new() { CategoryId = 11, Name = "SSIS Entry Package", Description = "SSIS entry-point packages" };
    public static CategoryDto AzureSqlDatabase { get; } = new() { CategoryId = 12, Name = "Azure - SQL Database", Description = "Azure SQL Database availability" };
    public static CategoryDto AzureSqlSizeChecks { get; } = new() { CategoryId = 13, Name = "Azure - SQL Size Checks", Description = "Azure SQL Database size" };
    public static CategoryDto AzureSqlStatements { get; } = new() { CategoryId = 14, Name = "Azure - SQL Statements", Description = "Custom Azure SQL statements" };
    public static CategoryDto PostgreSqlServer { get; } = new() { CategoryId = 15, Name = "PostgreSQL - Server", Description = "PostgreSQL server availability" };
    public static CategoryDto PostgreSqlStatements { get; } = new() { CategoryId = 16, Name = "PostgreSQL - SQL Statements", Description = "Custom PostgreSQL statements" };

    /// <summary>
    /// Unlike the others this is an instance property, so each CategoryTypeService gets its own
    /// object. Id 100 keeps it apart from the 1 to 16 range.
    /// </summary>
    public CategoryDto AiDiagnostics { get; } = new() { CategoryId = 100, Name = "AI Diagnostics", Description = "AI-based diagnostics and log analysis" };

    /// <summary>
    /// Builds a new collection on each call with 17 entries: the sixteen static categories in id
    /// order, followed by AiDiagnostics from this instance.
    /// </summary>
    public IEnumerable<CategoryDto> GetCategories() =>
    [
        SqlServerInstance, SqlServerSizeChecks, SqlServerBackups, SqlServerAgent, SqlServerBlocking, SqlServerJobs, SqlServerStatements,
        SsisInstance, SsisProject, SsisPackage, SsisEntryPointPackage, AzureSqlDatabase, AzureSqlSizeChecks, AzureSqlStatements,
        PostgreSqlServer, PostgreSqlStatements, AiDiagnostics
    ];
}
