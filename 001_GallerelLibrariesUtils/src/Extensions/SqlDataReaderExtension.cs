/*
 * Reads a string column as null when the value is DBNull, where GetString alone would throw.
 */
using Microsoft.Data.SqlClient;
using System.Data;

namespace Gallerel.Libraries.Utils.Extensions
{
    public static class SqlDataReaderExtension
    {
        public static string GetNullOrString(this SqlDataReader reader, int colIndex)
        {
            return reader.IsDBNull(colIndex) ? null : reader.GetString(colIndex);
        }
    }
}
