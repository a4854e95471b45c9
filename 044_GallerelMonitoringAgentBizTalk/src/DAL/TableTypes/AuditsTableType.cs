/*
 * Describes the audit row that audit queries map into and builds the DataTable sent as the audits
 * table-valued parameter, either empty or filled from overview items.
 */
using System.Collections.Generic;
using System.Data;
using Gallerel.MonitoringAgent.BizTalk.Models;

namespace Gallerel.MonitoringAgent.BizTalk.DAL.TableTypes
{
    internal class AuditsTableType
    {
        public AuditsTableType()
        {
        }

        public string Name { get; set; }

        public string Type { get; set; }

        public string ApplicationName { get; set; }

        public string Operation { get; set; }

        public string CreatedBy { get; set; }

        /// <summary>
        /// Only Name, Type and ApplicationName become columns; Operation and CreatedBy are not
        /// sent. SqlClient passes these columns by position, so reordering them changes what the
        /// procedure receives.
        /// </summary>
        internal static DataTable CreateEmpty()
        {
            return new DataTable
            {
                Columns =
                    {
                        { new DataColumn("Name", typeof(string)) },
                        { new DataColumn("Type", typeof(string)) },
                        { new DataColumn("ApplicationName", typeof(string)) },
                    }
            };
        }

        /// <summary>
        /// One row per item in list order, duplicates kept; two items give a two-row table.
        /// </summary>
        internal static DataTable Create(List<BizTalkOverviewItem> values)
        {
            var idTable = CreateEmpty();
            foreach (var value in values)
            {
                var row = idTable.NewRow();
                row["Name"] = value.Name;
                row["Type"] = value.Type;
                row["ApplicationName"] = value.ApplicationName;

                idTable.Rows.Add(row);
            }
            return idTable;
        }
    }
}
