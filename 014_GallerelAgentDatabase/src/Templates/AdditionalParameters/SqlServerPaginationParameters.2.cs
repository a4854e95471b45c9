/*
 * Tags the base pagination parameters with an AdditionalParameters key and adds no members of its
 * own.
 */
using Gallerel.Agent.Core;

namespace Gallerel.Agent.Database.Templates.AdditionalParameters;

[AdditionalParameters("SQL Instance_ViewSqlServerLog")]
public class SqlServerPaginationParameters : PaginationParametersBase
{
}
