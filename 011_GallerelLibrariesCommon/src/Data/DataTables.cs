namespace Gallerel.Libraries.Common.Data
{
    public static class DataTable
    {
        public static bool HasData(this System.Data.DataTable table) => table != null && table.Rows.Count > 0;

        public static int CountRows(this System.Data.DataTable table) => table?.Rows.Count ?? 0;
    }

    public static class DataSet
    {
        /// <summary>
        /// True when the first table of the set has rows.
        /// </summary>
        public static bool HasData(System.Data.DataSet dataSet) => dataSet != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].HasData();
    }
}
