/*
 * Packs BPM phase models into a three-column DataTable of PhaseId, BPMId and Offset and passes it
 * to Dapper as @phases. AddBPMPhases sends the filled table from Create, or the bare schema from
 * CreateEmpty when the list is null or empty.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;

namespace Gallerel.Libraries.DAL.TableTypes
{
    internal static class BPMPhasesTableType
    {
        internal static DataTable CreateEmpty()
        {
            var table = new DataTable
            {
                Columns =
                {
                    new DataColumn("PhaseId", typeof(int)),
                    new DataColumn("BPMId", typeof(int)),
                    new DataColumn("Offset", typeof(float))
                }
            };

            return table;
        }

        /// <summary>
        /// Needs a non-null list; null is only handled by AddBPMPhases, which skips this method for
        /// null or empty input.
        /// </summary>
        internal static DataTable Create(List<Libraries.Model.Config.BPMPhase> phases)
        {
            var table = CreateEmpty();

            foreach (var phase in phases)
            {
                var row = table.NewRow();

                row["PhaseId"] = phase.PhaseId;
                row["BPMId"] = phase.BPMId;
                row["Offset"] = phase.Offset;

                table.Rows.Add(row);
            }

            return table;
        }

        internal static void AddBPMPhases(this DynamicParameters p,
            List<Libraries.Model.Config.BPMPhase> phases)
        {
            // Sending the empty schema instead of skipping the parameter means the query always
            // receives @phases, with zero rows when there are no phases.
            if (phases != null && phases.Count > 0)
            {
                p.Add("@phases", Create(phases), DbType.Object);
            }
            else
            {
                p.Add("@phases", CreateEmpty(), DbType.Object);
            }
        }
    }
}
