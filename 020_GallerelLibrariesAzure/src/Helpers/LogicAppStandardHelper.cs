namespace Gallerel.Libraries.Azure.Helpers;

public static class LogicAppStandardHelper
{
    /// <summary>
    /// OData operators for table-storage filters.
    /// </summary>
    public static class ComparisonOperators
    {
        public const string Equal = "eq";
        public const string GreaterThan = "gt";
        public const string AND = "and";
    }

    /// <summary>
    /// Keeps the first item of each key.
    /// </summary>
    public static IEnumerable<T> DistinctByProperty<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
    {
        var seen = new HashSet<TKey>();
        return source.Where(item => seen.Add(keySelector(item)));
    }
}
