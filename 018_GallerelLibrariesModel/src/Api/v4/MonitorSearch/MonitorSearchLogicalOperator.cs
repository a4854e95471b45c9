/*
 * Logical operators AND (1) and OR (2) for monitor search.
 */
namespace Gallerel.Libraries.Model.Api.v4.MonitorSearch;

public enum MonitorSearchLogicalOperator
{
    AND = 1,
    OR = 2,
}
