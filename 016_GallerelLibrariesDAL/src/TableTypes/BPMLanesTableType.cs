/*
 * Packs BPM lane models into a four-column DataTable and adds it to Dapper parameters as the
 * table-valued parameter @lanes. CreateEmpty fixes the schema, Create fills one row per lane, and
 * AddBPMLanes falls back to the empty schema when there are no lanes.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;

namespace Gallerel.Libraries.DAL.TableTypes
{
    internal static class BPMLanesTableType
    {
        internal static DataTable CreateEmpty()
        {
            // Columns are matched by position against the database table type, so this order must
            // stay in step with it.
            var table = new DataTable
            {
                Columns =
                {
                    new DataColumn("LaneId", typeof(int)),
                    new DataColumn("BPMId", typeof(int)),
                    new DataColumn("DomainId", typeof(int)),
                    new DataColumn("Height", typeof(float))
                }
            };

            return table;
        }

        internal static DataTable Create(List<Libraries.Model.Config.BPMLane> lanes)
        {
            var table = CreateEmpty();

            foreach (var lane in lanes)
            {
                var row = table.NewRow();

                row["LaneId"] = lane.LaneId;
                row["BPMId"] = lane.BPMId;
                row["DomainId"] = lane.DomainId;
                row["Height"] = lane.Height;

                table.Rows.Add(row);
            }

            return table;
        }

        internal static void AddBPMLanes(this DynamicParameters p,
            List<Libraries.Model.Config.BPMLane> lanes)
        {
            // A null or empty list still adds @lanes as a zero-row table, so the query never lacks
            // the argument.
            if (lanes != null && lanes.Count > 0)
            {
                p.Add("@lanes", Create(lanes), DbType.Object);
            }
            else
            {
                p.Add("@lanes", CreateEmpty(), DbType.Object);
            }
        }
    }
}
