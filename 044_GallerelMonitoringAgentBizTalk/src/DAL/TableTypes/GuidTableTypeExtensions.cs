/*
 * Adds a Guid list to Dapper parameters as a table-valued parameter, prefixing the name with @.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Dapper;

namespace Gallerel.MonitoringAgent.BizTalk.DAL.TableTypes
{
    public static class GuidTableTypeExtensions
    {
        internal static void AddGuidTable(this DynamicParameters p, List<Guid> guidList, string name)
        {
            // Null and empty lists both take the CreateEmpty branch, so the parameter is always
            // present with its Id column.
            if (guidList != null && guidList.Count > 0)
            {
                p.Add(string.Concat("@", name), GuidTableType.Create(guidList), DbType.Object, ParameterDirection.Input);
            }
            else
            {
                p.Add(string.Concat("@", name), GuidTableType.CreateEmpty(), DbType.Object, ParameterDirection.Input);
            }
        }
    }
}
