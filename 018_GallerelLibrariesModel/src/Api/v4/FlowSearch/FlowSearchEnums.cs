/*
 * Logical operators for flow search filters, and sort directions ASC and DESC.
 */
namespace Gallerel.Libraries.Model.Api.v4.FlowSearch;

public enum FlowSearchLogicalOperator
{
    AND = 1,
    OR = 2,
    And = AND
}

public enum FlowSearchSort
{
    ASC,
    DESC
}
