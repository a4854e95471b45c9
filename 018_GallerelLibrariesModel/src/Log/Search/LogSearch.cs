/*
 * Routing, own-server extent and sort direction for log searches, where each enum defaults to its
 * zero member: None, ConfigurationServer or ASC.
 */
namespace Gallerel.Libraries.Model.Log.Search
{
    public enum LogSearchOwnServerExtent
    {
        None = 0,
        Part = 1,
        All = 2
    }

    public enum LogSearchRouteKind
    {
        ConfigurationServer=0,
        LinkedServer=1,
        OwnServer=2
    }

    public enum SearchSort
    {
        ASC = 0,
        DESC = 1,
        Descending = DESC,
        Ascending = ASC
    }
}
