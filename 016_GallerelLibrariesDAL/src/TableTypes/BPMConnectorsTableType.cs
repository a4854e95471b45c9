/*
 * Turns a list of BPM connector models into an in-memory DataTable and attaches it to Dapper
 * parameters as the table-valued parameter @connectors. CreateEmpty defines the column schema,
 * Create builds on that schema with one row per connector, and AddBPMConnectors chooses between
 * the two so the parameter is always supplied.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;

namespace Gallerel.Libraries.DAL.TableTypes
{
    internal static class BPMConnectorsTableType
    {
        /// <summary>
        /// Column order and types must match the database table type this is sent as, because
        /// table-valued parameter columns are matched by position, not by name. Adding, removing or
        /// moving a column here needs the same change on the database side.
        /// </summary>
        internal static DataTable CreateEmpty()
        {
            var table = new DataTable
            {
                Columns =
                {
                    new DataColumn("ConnectorId", typeof(int)),
                    new DataColumn("BPMId", typeof(int)),
                    new DataColumn("Style", typeof(byte)),
                    new DataColumn("Label", typeof(string)),
                    new DataColumn("From_ServiceId", typeof(int)),
                    new DataColumn("From_ProcessId", typeof(int)),
                    new DataColumn("From_X", typeof(float)),
                    new DataColumn("From_Y", typeof(float)),
                    new DataColumn("From_Port", typeof(byte)),
                    new DataColumn("To_ServiceId", typeof(int)),
                    new DataColumn("To_ProcessId", typeof(int)),
                    new DataColumn("To_X", typeof(float)),
                    new DataColumn("To_Y", typeof(float)),
                    new DataColumn("To_Port", typeof(byte))
                }
            };

            return table;
        }

        /// <summary>
        /// Expects a non-null list, since the foreach throws on null; AddBPMConnectors routes null
        /// to CreateEmpty instead.
        /// </summary>
        internal static DataTable Create(List<Libraries.Model.Config.BPMConnector> connectors)
        {
            var table = CreateEmpty();

            foreach (var connector in connectors)
            {
                var row = table.NewRow();

                row["ConnectorId"] = connector.ConnectorId;
                row["BPMId"] = connector.BPMId;
                row["Style"] = connector.Style;
                row["Label"] = connector.Label;
                // The four endpoint ids are nullable and are written as DBNull when unset, so they
                // reach SQL as NULL rather than 0; for example From_ServiceId 5 with
                // From_ProcessId null gives 5 and DBNull.
                row["From_ServiceId"] = connector.From_ServiceId.HasValue ? connector.From_ServiceId.Value : DBNull.Value;
                row["From_ProcessId"] = connector.From_ProcessId.HasValue ? connector.From_ProcessId.Value : DBNull.Value;
                row["From_X"] = connector.From_X;
                row["From_Y"] = connector.From_Y;
                row["From_Port"] = connector.From_Port;
                row["To_ServiceId"] = connector.To_ServiceId.HasValue ? connector.To_ServiceId.Value : DBNull.Value;
                row["To_ProcessId"] = connector.To_ProcessId.HasValue ? connector.To_ProcessId.Value : DBNull.Value;
                row["To_X"] = connector.To_X;
                row["To_Y"] = connector.To_Y;
                row["To_Port"] = connector.To_Port;

                table.Rows.Add(row);
            }

            return table;
        }

        internal static void AddBPMConnectors(this DynamicParameters p,
            List<Libraries.Model.Config.BPMConnector> connectors)
        {
            if (connectors != null && connectors.Count > 0)
            {
                p.Add("@connectors", Create(connectors), DbType.Object);
            }
            else
            {
                p.Add("@connectors", CreateEmpty(), DbType.Object);
            }
        }
    }
}
