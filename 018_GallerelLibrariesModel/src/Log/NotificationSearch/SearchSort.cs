/*
 * Sort direction for notification searches, where ascending is the default value.
 */
namespace Gallerel.Libraries.Model.Log.NotificationSearch
{
    public enum SearchSort
    {
        ASC = 0,
        DESC = 1
    }
}
