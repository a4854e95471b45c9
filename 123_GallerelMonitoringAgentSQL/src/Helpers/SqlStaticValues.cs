using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.MonitoringAgent.SQL.Models.Settings;

namespace Gallerel.MonitoringAgent.SQL.Helpers
{
    /// <summary>
    /// The option lists the configuration schema's selects read through $AutoField.values.
    /// </summary>
    public class SqlStaticValues : IValues
    {
        public Dictionary<int, string> ExecuteCommands = new Dictionary<int, string>
        {
            { (int)CommandType.Text, "Text" },
            { (int)CommandType.StoredProcedure, "Stored Procedure" }
        };

        /// <summary>
        /// PostgreSQL statements run as text only.
        /// </summary>
        public Dictionary<int, string> ExecutePostgreSQLCommands = new Dictionary<int, string>
        {
            { (int)CommandType.Text, "Text" }
        };

        public Dictionary<int, string> DayOfWeek = ToDictionary<DayOfWeek>();

        public Dictionary<int, string> PartialIntervalType = ToDictionary<PartialIntervalType>();

        public Dictionary<int, string> SizeEvaluationType = ToDictionary<SizeEvaluationType>();

        /// <summary>
        /// Specific cultures by name, shown with their native name, e.g. "svenska (Sverige) (sv-SE)".
        /// </summary>
        public Dictionary<string, string> CultureInfoList = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
            .ToDictionary(c => c.Name, c => $"{c.NativeName} ({c.Name})");

        private static Dictionary<int, string> ToDictionary<T>() where T : Enum =>
            Enum.GetValues(typeof(T)).Cast<T>().ToDictionary(v => Convert.ToInt32(v), v => v.ToString());
    }
}
