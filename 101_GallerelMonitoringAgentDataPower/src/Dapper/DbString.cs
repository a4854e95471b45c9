using System;
using System.Data;

namespace Dapper
{
    /// <summary>
    /// Used to pass a DbString as a command parameter.
    /// </summary>
    public sealed class DbString
    {
        /// <summary>
        /// Create a new DbString.
        /// </summary>
        public DbString()
        {
            Length = -1;
        }

        /// <summary>
        /// Ansi vs Unicode
        /// </summary>
        public bool IsAnsi { get; set; }
        /// <summary>
        /// Fixed length
        /// </summary>
        public bool IsFixedLength { get; set; }
        /// <summary>
        /// Length of the string -1 for max
        /// </summary>
        public int Length { get; set; }
        /// <summary>
        /// The value of the string
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// Add the parameter to the command... internal use only.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="name"></param>
        public void AddParameter(IDbCommand command, string name)
        {
            if (IsFixedLength && Length == -1)
            {
                throw new InvalidOperationException("If specifying IsFixedLength,  a Length must also be specified");
            }
            var param = command.CreateParameter();
            param.ParameterName = name;
            param.Value = (object)Value ?? DBNull.Value;
            if (Length == -1 && Value != null && Value.Length <= 4000)
            {
                param.Size = 4000;
            }
            else
            {
                param.Size = Length;
            }
            param.DbType = IsAnsi
                ? (IsFixedLength ? System.Data.DbType.AnsiStringFixedLength : System.Data.DbType.AnsiString)
                : (IsFixedLength ? System.Data.DbType.StringFixedLength : System.Data.DbType.String);
            command.Parameters.Add(param);
        }
    }

}
