/*
 * Logical operators AND (1) and OR (2) for notification search.
 */
namespace Gallerel.Libraries.Model.Api.v4.NotificationSearch
{
    public enum NotificationSearchLogicalOperator
    {
        AND = 1,
        OR = 2,
    }
}
