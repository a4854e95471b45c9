/*
 * Builds the single-column Guid DataTable used as a table-valued parameter, either empty or with
 * one row per Guid.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Gallerel.MonitoringAgent.BizTalk.DAL.TableTypes
{
    public class GuidTableType
    {
        public Guid Id { get; set; }

        internal static DataTable CreateEmpty()
        {
            return new DataTable
            {
                Columns =
                    {
                        { new DataColumn("Id", typeof(Guid)) }
                    }
            };
        }

        /// <summary>
        /// values must not be null; AddGuidTable calls CreateEmpty instead for null. Rows keep list
        /// order and duplicates stay.
        /// </summary>
        internal static DataTable Create(List<Guid> values)
        {
            var idTable = CreateEmpty();
            foreach (var value in values)
            {
                var row = idTable.NewRow();
                row["Id"] = value;

                idTable.Rows.Add(row);
            }
            return idTable;
        }
    }
}
