/*
 * Adds overview items to Dapper parameters as an audits table-valued parameter, or an empty table
 * with the same columns when the list is null or empty.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Gallerel.MonitoringAgent.BizTalk.Models;

namespace Gallerel.MonitoringAgent.BizTalk.DAL.TableTypes
{
    public static class AuditTableTypeExtensions
    {
        internal static void AddAuditsTable(this DynamicParameters p, IEnumerable<BizTalkOverviewItem> list, string name)
        {
            if (list != null && list.Any())
            {
                // The name gets an @ prefix, so "data" becomes "@data"; a DataTable value is sent
                // as a table-valued parameter.
                p.Add(string.Concat("@", name), AuditsTableType.Create(list.ToList()), DbType.Object, ParameterDirection.Input);
            }
            else
            {
                p.Add(string.Concat("@", name), AuditsTableType.CreateEmpty(), DbType.Object, ParameterDirection.Input);
            }
        }
    }
}
