/*
 * Adds a metric values table to Dapper parameters under the given name prefixed with @. When the
 * list is null or empty it sends an empty table with the same columns, so the procedure always
 * receives a table.
 */
using System.Collections.Generic;
using System.Data;
using Dapper;
using Gallerel.Libraries.Models.Generic.Metrics.Storage;

namespace Gallerel.MonitoringAgent.BizTalk.DAL.TableTypes
{
    internal static class MetricValuesTableTypeExtensions
    {
        internal static void AddMetricValuesTable(
            this DynamicParameters p, List<Metric> list, string name)
        {
            if ((list != null) && (list.Count > 0))
            {
                p.Add("@" + name, MetricValuesTableType.Create(list), DbType.Object);
            }
            else
            {
                p.Add("@" + name, MetricValuesTableType.CreateEmpty(), DbType.Object);
            }
        }
    }
}
