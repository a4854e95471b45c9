/*
 * Converts BPM process models into a DataTable and attaches it to Dapper parameters as the
 * table-valued parameter @processes. CreateEmpty defines the nine columns, Create copies each
 * process into one row on that schema, and AddBPMProcesses decides whether a filled or empty table
 * is sent.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;

namespace Gallerel.Libraries.DAL.TableTypes
{
    internal static class BPMProcessesTableType
    {
        internal static DataTable CreateEmpty()
        {
            // Position matters: table-valued parameter columns map by ordinal, so this order has
            // to match the database table type exactly.
            var table = new DataTable
            {
                Columns =
                {
                    new DataColumn("ProcessBPMId", typeof(int)),
                    new DataColumn("BPMId", typeof(int)),
                    new DataColumn("LaneId", typeof(int)),
                    new DataColumn("PhaseId", typeof(int)),
                    new DataColumn("Width", typeof(float)),
                    new DataColumn("Height", typeof(float)),
                    new DataColumn("X", typeof(float)),
                    new DataColumn("Y", typeof(float)),
                    new DataColumn("ArtifactRenaming", typeof(string))
                }
            };

            return table;
        }

        /// <summary>
        /// Every property is copied as it is, with no null handling, unlike the optional ids in the
        /// connector table.
        /// </summary>
        internal static DataTable Create(List<Libraries.Model.Config.BPMProcess> processes)
        {
            var table = CreateEmpty();

            foreach (var process in processes)
            {
                var row = table.NewRow();

                row["ProcessBPMId"] = process.ProcessBPMId;
                row["BPMId"] = process.BPMId;
                row["LaneId"] = process.LaneId;
                row["PhaseId"] = process.PhaseId;
                row["Width"] = process.Width;
                row["Height"] = process.Height;
                row["X"] = process.X;
                row["Y"] = process.Y;
                // ArtifactRenaming is the only text column; the layout fields Width, Height, X and
                // Y are floats.
                row["ArtifactRenaming"] = process.ArtifactRenaming;

                table.Rows.Add(row);
            }

            return table;
        }

        internal static void AddBPMProcesses(this DynamicParameters p,
            List<Libraries.Model.Config.BPMProcess> processes)
        {
            // Null and empty input both result in a zero-row @processes table rather than a
            // missing parameter.
            if (processes != null && processes.Count > 0)
            {
                p.Add("@processes", Create(processes), DbType.Object);
            }
            else
            {
                p.Add("@processes", CreateEmpty(), DbType.Object);
            }
        }
    }
}
