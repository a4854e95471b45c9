using System;
using System.Data;

namespace Dapper
{
    /// <summary>
    /// Represents a string parameter with explicit ansi/unicode, fixed length and size settings
    /// </summary>
    public sealed class DbString
    {
        /// <summary>
        /// Create a new instance of DbString
        /// </summary>
        public DbString() { Length = -1; }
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
        /// Add the parameter to the command... internal use only
        /// </summary>
        /// <param name="command"></param>
        /// <param name="name"></param>
        public void AddParameter(IDbCommand command, string name)
        {
            // A fixed-length type needs an explicit size, so -1 (max) is rejected here before any
            // parameter is created.
            if (IsFixedLength && Length == -1)
            {
                throw new InvalidOperationException("If specifying IsFixedLength,  a Length must also be specified");
            }
            var param = command.CreateParameter();
            param.ParameterName = name;
            param.Value = (object)Value ?? DBNull.Value;
            // Strings of up to 4000 characters share size 4000 so commands reuse one plan shape;
            // longer or null values keep -1. Example: 10 chars gives 4000, 5000 chars gives -1.
            param.Size = Length == -1 && Value != null && Value.Length <= 4000 ? 4000 : Length; // Size needs to be specified for parameters otherwise it will choke on anything larger than 4000 characters.

            // The type is picked from both flags, e.g. IsAnsi with IsFixedLength gives
            // AnsiStringFixedLength.
            param.DbType = IsAnsi
                ? (IsFixedLength ? DbType.AnsiStringFixedLength : DbType.AnsiString)
                : (IsFixedLength ? DbType.StringFixedLength : DbType.String);
            command.Parameters.Add(param);
        }
    }
}
