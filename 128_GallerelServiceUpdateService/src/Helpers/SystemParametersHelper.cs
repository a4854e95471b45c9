/*
 * Reads and writes key/value rows in the SystemParameters table, opening one connection per call.
 * Lookups go by Key: GetValue returns only the Value string, Get fills a whole SystemParameter,
 * and GetValues returns every row. Save upserts by Key with a value passed separately from the
 * parameter object. The object's DataType and Description take effect only when the key is new.
 */
using Gallerel.Libraries.Common.Sql;
using Gallerel.Libraries.Contracts;
using Gallerel.Libraries.Models.Update.Gallerel.Config;
using Gallerel.Libraries.Utils.Extensions;
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using System.Data;
using Microsoft.SqlServer.Dac;
using System.IO.Compression;
using Gallerel.Libraries.Utils;

namespace Gallerel.Service.UpdateService.Helpers
{
    public static class SystemParametersHelper
    {
        #region Sql
        /// <summary>
        /// Matches on Key only. For an existing key, only Value and the change stamp are updated.
        /// DataType and Description are written only on insert, so passing new ones for an existing
        /// key changes nothing.
        /// </summary>
        private const string systemParameterMerge = @"MERGE [SystemParameters] SP USING(SELECT @key) AS SPS([Key]) ON SP.[Key] = SPS.[Key]
WHEN MATCHED THEN UPDATE SET SP.[Value] = @value, [ChangedBy]=SYSTEM_USER, [Changed]=SYSUTCDATETIME()
WHEN NOT MATCHED THEN INSERT([Key], [Value], [DataType], [Description], [CreatedBy], [Created], [ChangedBy], [Changed]) 
VALUES(@key, @value, @dataType, @description, SYSTEM_USER, SYSUTCDATETIME(),SYSTEM_USER,SYSUTCDATETIME());";


        private const string systemParameterSelect = @"SELECT [Value] FROM [SystemParameters] WHERE [Key] = @key";

        /// <summary>
        /// Has no ORDER BY, so GetValues returns rows in whatever order the server produces them.
        /// </summary>
        private const string systemParametersSelect = @"SELECT [Key], [Value], [DataType], [Description] FROM [SystemParameters]";

        private const string systemParameterInfoSelect = @"SELECT [Key], [Value], [DataType], [Description] FROM [SystemParameters] WHERE [Key] = @key";
        #endregion

        /// <summary>
        /// Returns the Value for systemParameter.Key, or null when the key does not exist. Only Key
        /// is read from the argument. If several rows were read, the last one wins.
        /// </summary>
        public static string GetValue(string connectionString, SystemParameter systemParameter)
        {
            string value = null;
            using (SqlConnection cn = new SqlConnection(connectionString))
            {
                using (SqlCommand command = new SqlCommand())
                {
                    command.Connection = cn;
                    command.CommandType = CommandType.Text;
                    command.CommandText = systemParameterSelect;
                    command.Parameters.Add("@key", System.Data.SqlDbType.VarChar, 255).Value = systemParameter.Key;

                    try
                    {
                        cn.Open();
                        SqlDataReader rdr = command.ExecuteReader();
                        if (rdr.HasRows)
                        {
                            while (rdr.Read())
                            {
                                value = rdr.GetNullOrString(0);
                            }
                        }
                        rdr.Close();
                    }
                    catch (SqlException)
                    {
                        throw;
                    }
                    finally
                    {
                        cn.Close();
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Unlike GetValue, this never returns null. A missing key yields a fresh SystemParameter
        /// with none of its fields set by this method.
        /// </summary>
        public static SystemParameter Get(string connectionString, SystemParameter systemParameter)
        {
            var returnValue = new SystemParameter();
            using (SqlConnection cn = new SqlConnection(connectionString))
            {
                using (SqlCommand command = new SqlCommand())
                {
                    command.Connection = cn;
                    command.CommandType = CommandType.Text;
                    command.CommandText = systemParameterInfoSelect;
                    command.Parameters.Add("@key", System.Data.SqlDbType.VarChar, 255).Value = systemParameter.Key;

                    try
                    {
                        cn.Open();
                        SqlDataReader rdr = command.ExecuteReader();
                        if (rdr.HasRows)
                        {
                            while (rdr.Read())
                            {
                                returnValue.Key = rdr.GetString(0);
                                returnValue.Value = rdr.GetNullOrString(1);
                                // DataType and Description are read with GetString, so a NULL in
                                // either column throws.
                                returnValue.DataType = rdr.GetString(2);
                                returnValue.Description = rdr.GetString(3);
                            }
                        }
                        rdr.Close();
                    }
                    catch (SqlException)
                    {
                        throw;
                    }
                    finally
                    {
                        cn.Close();
                    }
                }
            }
            return returnValue;
        }
 
        /// <summary>
        /// Returns all parameters, one object per row. An empty table gives an empty list.
        /// </summary>
        internal static List<SystemParameter> GetValues(string connectionString)
        {
            var sysParams = new List<SystemParameter>();

            using (SqlConnection cn = new SqlConnection(connectionString))
            {
                using (SqlCommand command = new SqlCommand())
                {
                    command.Connection = cn;
                    command.CommandType = CommandType.Text;
                    command.CommandText = systemParametersSelect;

                    try
                    {
                        cn.Open();
                        SqlDataReader rdr = command.ExecuteReader();
                        if (rdr.HasRows)
                        {
                            while (rdr.Read())
                            {
                                var sysParam = new SystemParameter();
                                sysParam.Key = rdr.GetString(0);
                                sysParam.Value = rdr.GetNullOrString(1);
                                sysParam.DataType = rdr.GetString(2);
                                sysParam.Description = rdr.GetString(3);
                                
                                sysParams.Add(sysParam);
                            }
                        }
                        rdr.Close();
                    }
                    catch (SqlException)
                    {
                        throw;
                    }
                    finally
                    {
                        cn.Close();
                    }
                }
            }
          

            return sysParams;
        }

        /// <summary>
        /// Upserts systemParameter.Key with the separate value argument; systemParameter.Value is
        /// not used. There is no catch block here, but a SqlException still propagates unchanged
        /// and the finally still closes the connection.
        /// </summary>
        public static void Save(string connectionString, SystemParameter systemParameter, string value)
        {
            using (SqlConnection cn = new SqlConnection(connectionString))
            {
                using (SqlCommand command = new SqlCommand())
                {
                    command.Connection = cn;
                    command.CommandType = CommandType.Text;
                    command.CommandText = systemParameterMerge;
                    command.Parameters.Add("@key", System.Data.SqlDbType.VarChar, 255).Value = systemParameter.Key;
                    command.Parameters.Add("@value", System.Data.SqlDbType.VarChar).Value = value;
                    command.Parameters.Add("@dataType", System.Data.SqlDbType.VarChar, 255).Value = systemParameter.DataType;
                    command.Parameters.Add("@description", System.Data.SqlDbType.VarChar).Value = systemParameter.Description;


                    try
                    {
                        cn.Open();
                        int affected = command.ExecuteNonQuery();
                    }
                    finally
                    {
                        cn.Close();
                    }
                }
            }
        }
    }
}
