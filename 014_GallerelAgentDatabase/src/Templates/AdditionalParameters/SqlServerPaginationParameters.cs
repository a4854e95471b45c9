using Gallerel.Agent.Core;
using Microsoft.AspNetCore.Mvc;

namespace Gallerel.Agent.Database.Templates.AdditionalParameters;

/// <summary>
/// SQL Server-specific pagination parameters for log viewing.
/// </summary>
[AdditionalParameters("SQL Instance_ViewSqlServerLog")]
public class SqlServerPaginationParameters : PaginationParametersBase
{
}
