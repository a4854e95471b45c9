/*
 * Holds a string value with its encoding and length options, and turns it into a typed command
 * parameter through AddParameter.
 */
using System;
using System.Data;

namespace Gallerel.Agent.AzureLogicApps.DAL.Dapper
{
    public sealed class DbString
    {
        public DbString()
        {
            Length = -1;
        }

        public bool IsAnsi { get; set; }
        public bool IsFixedLength { get; set; }

        public int Length { get; set; }

        public string Value { get; set; }

        public void AddParameter(IDbCommand command, string name)
        {
            // Fixed-length types need an explicit size, so the default Length of -1 is rejected
            // here.
            if (IsFixedLength && Length == -1)
            {
                throw new InvalidOperationException("If specifying IsFixedLength,  a Length must also be specified");
            }

            var param = command.CreateParameter();
            param.ParameterName = name;
            param.Value = (object)Value ?? DBNull.Value;
            // Size is set to 4000 when Value is 4000 characters or fewer, which keeps one size for
            // all short strings. A 5000-character value or a null Value with Length -1 gets Size
            // -1.
            if (Length == -1 && Value != null && Value.Length <= 4000)
            {
                param.Size = 4000;
            }
            else
            {
                param.Size = Length;
            }
            // IsAnsi and IsFixedLength together pick one of four string DbTypes.
            param.DbType = IsAnsi
                              ? IsFixedLength
                                    ? DbType.AnsiStringFixedLength
                                    : DbType.AnsiString
                              : IsFixedLength
                                    ? DbType.StringFixedLength
                                    : DbType.String;
            command.Parameters.Add(param);
        }
    }
}
