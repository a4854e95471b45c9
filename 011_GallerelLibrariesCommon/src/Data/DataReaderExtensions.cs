/*
 * Each helper checks IsDBNull before calling the typed getter, so a database NULL column comes
 * back as C# null instead of reaching the getter.
 */
using System;
using System.Data;

namespace Gallerel.Libraries.Common
{
    public static class DataReaderExtensions
    {
        public static long? GetNullableInt64(this IDataRecord record, int index) => record.IsDBNull(index) ? null : record.GetInt64(index);

        public static string GetNullOrString(this IDataRecord record, int index) => record.IsDBNull(index) ? null : record.GetString(index);

        public static DateTime? GetNullableDateTime(this IDataRecord record, int index) => record.IsDBNull(index) ? null : record.GetDateTime(index);
    }
}
