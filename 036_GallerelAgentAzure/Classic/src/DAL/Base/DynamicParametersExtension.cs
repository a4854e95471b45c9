/*
 * Adds a DateTime parameter to Dapper parameters, sending null as DBNull and other values as
 * DateTime2.
 */
using Dapper;
using System;
using System.Data;

namespace Gallerel.Agent.Azure.DAL.Base
{
    public static class DynamicParametersExtension
    {
        public static void AddNullableDateTime(this DynamicParameters p, string name, Nullable<System.DateTime> value)
        {
            if (value == null)
            {
                p.Add(name, DBNull.Value);
            }
            else
            {
                p.Add(name, value, DbType.DateTime2);
            }
        }
    }
}
