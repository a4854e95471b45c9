/*
 * Converts BPM service models into a DataTable and sends it through Dapper as the table-valued
 * parameter @services. Its columns match the process table except for ServiceId in first place.
 * CreateEmpty builds the schema, Create adds one row per service, and AddBPMServices picks the
 * filled or empty table.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;

namespace Gallerel.Libraries.DAL.TableTypes
{
    internal static class BPMServicesTableType
    {
        internal static DataTable CreateEmpty()
        {
            // The order here must follow the database table type, since table-valued parameter
            // columns are bound by position.
            var table = new DataTable
            {
                Columns =
                {
                    new DataColumn("ServiceId", typeof(int)),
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
        /// A null list throws in the foreach; callers reach this only through AddBPMServices, which
        /// checks for null first.
        /// </summary>
        internal static DataTable Create(List<Libraries.Model.Config.BPMService> services)
        {
            var table = CreateEmpty();

            foreach (var service in services)
            {
                var row = table.NewRow();

                row["ServiceId"] = service.ServiceId;
                row["BPMId"] = service.BPMId;
                row["LaneId"] = service.LaneId;
                row["PhaseId"] = service.PhaseId;
                row["Width"] = service.Width;
                row["Height"] = service.Height;
                row["X"] = service.X;
                row["Y"] = service.Y;
                row["ArtifactRenaming"] = service.ArtifactRenaming;

                table.Rows.Add(row);
            }

            return table;
        }

        internal static void AddBPMServices(this DynamicParameters p,
            List<Libraries.Model.Config.BPMService> services)
        {
            // With no services the query still gets @services, as an empty table of the same
            // shape.
            if (services != null && services.Count > 0)
            {
                p.Add("@services", Create(services), DbType.Object);
            }
            else
            {
                p.Add("@services", CreateEmpty(), DbType.Object);
            }
        }
    }
}
