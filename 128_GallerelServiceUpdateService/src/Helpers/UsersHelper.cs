/*
 * Lists and adds administrator users, meaning users linked to RoleId 0 in UsersInRoles. A user is
 * exchanged as one domain\name string: GetValues joins it from the Domain and Name columns, and
 * Save splits it back apart. Save runs one batch that inserts the user if needed and then makes
 * sure the role link exists. It never updates an existing user's columns.
 */
using Gallerel.Libraries.Common.Sql;
using Gallerel.Libraries.Contracts;
using Gallerel.Libraries.Models.Update.Gallerel.Config;
using Gallerel.Libraries.Utils;
using Gallerel.Libraries.Utils.Extensions;
using Microsoft.Data.SqlClient;
using Microsoft.SqlServer.Dac;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO.Compression;
using System.Linq;

namespace Gallerel.Service.UpdateService.Helpers
{
    public static class UsersHelper
    {
        private const string administratorMerge = @"DECLARE @changeResult TABLE ([ChangeType] VARCHAR(10), [UserId] INT)
MERGE [Users] U USING(SELECT @userId) AS SPS([UserId]) ON U.[UserId] = SPS.[UserId]
WHEN NOT MATCHED THEN INSERT([Domain],[Name],[Description],[MailAddress],[IsActive],[IsDeleted],[CreatedBy],[Created],[ChangedBy],[Changed])
VALUES(@domain ,@name ,@description, NULL ,1  ,0 ,SYSTEM_USER ,SYSUTCDATETIME() ,SYSTEM_USER ,SYSUTCDATETIME())
OUTPUT $action, inserted.[UserId] INTO @changeResult;
IF EXISTS(SELECT 1 FROM @changeResult)
BEGIN
SELECT @userId = [UserId] FROM @changeResult
END
MERGE [UsersInRoles] UIR USING(SELECT @userId) AS SPS([UserId]) ON UIR.[UserId] = SPS.[UserId] AND UIR.[RoleId] = 0
WHEN NOT MATCHED THEN INSERT ([UserId],[RoleId],[CreatedBy],[Created])
VALUES (@userId,0,SYSTEM_USER,SYSUTCDATETIME());";

        /// <summary>
        /// Uses an inner join, so users without a role-0 link are not returned.
        /// </summary>
        private const string administratorsSelect = @"SELECT U.[UserId],[Domain],[Name],[Description] FROM [Users] U JOIN [UsersInRoles] UIR ON U.[UserId] = UIR.[UserId] WHERE UIR.[RoleId] = 0";

        internal static List<User> GetValues(string connectionString)
        {
            var users = new List<User>();

            using (SqlConnection cn = new SqlConnection(connectionString))
            {
                using (SqlCommand command = new SqlCommand())
                {
                    command.Connection = cn;
                    command.CommandType = CommandType.Text;
                    command.CommandText = administratorsSelect;

                    try
                    {
                        cn.Open();
                        SqlDataReader rdr = command.ExecuteReader();
                        if (rdr.HasRows)
                        {
                            while (rdr.Read())
                            {
                                var user = new User()
                                {
                                    UserId = rdr.GetInt32(0),
                                    DomainUserName = rdr.GetString(1) + "\\" + rdr.GetString(2),
                                    Description = rdr.GetNullOrString(3)
                                };

                                users.Add(user);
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

           return users;
        }

        public static void Save(string connectionString, User user)
        {
            using (SqlConnection cn = new SqlConnection(connectionString))
            {
                using (SqlCommand command = new SqlCommand())
                {
                    command.Connection = cn;
                    command.CommandType = CommandType.Text;
                    command.CommandText = administratorMerge;
                    // A user without an id is sent as DBNull, which makes the first MERGE insert a
                    // new user.
                    if (user.UserId.HasValue)
                    {
                        command.Parameters.Add("@userId", System.Data.SqlDbType.Int).Value = user.UserId.Value;
                    }
                    else
                    {
                        command.Parameters.AddWithValue("@userId", DBNull.Value);
                    }
            
                    // Uses the first and last parts of the split: "CORP\svc" gives domain "CORP"
                    // and name "svc". With no backslash, both get the whole string. With more than
                    // one backslash, the middle parts are dropped, so "a\b\c" gives "a" and "c".
                    command.Parameters.Add("@domain", SqlDbType.VarChar, 255).Value = user.DomainUserName.Split('\\').First();
                    command.Parameters.Add("@name", SqlDbType.VarChar, 255).Value = user.DomainUserName.Split('\\').Last();
                    // A null or empty description is stored as NULL rather than as an empty
                    // string.
                    if(!string.IsNullOrEmpty(user.Description))
                    {
                        command.Parameters.Add("@description", System.Data.SqlDbType.VarChar).Value = user.Description;
                    }
                    else
                    {
                        command.Parameters.AddWithValue("@description", DBNull.Value);
                    }

                    try
                    {
                        cn.Open();
                        int affected = command.ExecuteNonQuery();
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
        }
    }
}
