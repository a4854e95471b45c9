/*
 * Sort direction for log searches, where ASC is 0 and DESC is 1.
 */
namespace Gallerel.Libraries.Model.Log.Search
{
    public enum SearchSort
    {
        ASC,
        DESC
    }
}
