/*
 * Sort direction for monitor searches, where ascending is 0 and the default.
 */
namespace Gallerel.Libraries.Model.Log.MonitorSearch
{
    public enum SearchSort
    {
        ASC = 0,
        DESC = 1
    }
}
