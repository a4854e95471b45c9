/*
 * Sort direction for monitor searches, where ASC is 0 and DESC is 1.
 */
namespace Gallerel.Libraries.Model.Log.MonitorSearch
{
    public enum SearchSort
    {
        ASC,
        DESC
    }
}
