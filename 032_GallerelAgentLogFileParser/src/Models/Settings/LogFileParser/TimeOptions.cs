/*
 * Supplies the GUI with the list of time options as a map from each TimeOption enum value, cast to
 * int, to its display label.
 */
using System.Collections.Generic;

namespace Gallerel.Agent.LogFileParser.Models.Settings.LogFileParser
{
    public static class TimeOptions
    {
        /// <summary>
        ///     Available options for the GUI to present.
        /// </summary>
        public static Dictionary<int, string> GetTimeOptions
        {
            // Each read builds a fresh dictionary, so callers may change the result without
            // affecting later reads.
            get
            {
                // Keys come from the enum's numeric values; the collection initializer throws if
                // two members share a value, since Add rejects duplicate keys.
                return new Dictionary<int, string>
                {
                    { (int)TimeOption.Created_after_File_time_span, "Created after - File time span" },
                    { (int)TimeOption.Created_after_Clear_Date_Time, "Created after Clear Date Time" },
                    { (int)TimeOption.Created_after_Clear_Date_Time__File_time_span, "Created after Clear Date Time - File time span" },
                    { (int)TimeOption.Evaluate_all, "Evaluate all" },
                    { (int)TimeOption.Last_Created_one_file_only, "Last Created, one file only" },
                    { (int)TimeOption.Last_Modified_one_file_only, "Last Modified, one file only" },
                    { (int)TimeOption.Modified_after_Clear_Date_Time, "Modified after Clear Date Time" },
                    { (int)TimeOption.Modified_after__File_time_span, "Modified after - File time span" }
                };
            }
        }
    }
}
