using System;
using System.Data;

namespace Dapper
{
    /// <summary>
    /// Represents a placeholder for a string value that should be sent to the database as a unicode string (NVARCHAR) rather than
    /// as ANSI (VARCHAR). Note that for large blocks of text (4000+ characters on SQL server), you should consider explicitly
    /// setting the <see cref="Length"/> to <see cref="DbString.FixedLength"/> (-1) to prevent truncation issues.
    /// </summary>
    public sealed class DbString
    {
        /// <summary>
        /// Creates a new DbString instance
        /// </summary>
        public DbString() { Length = -1; }

        /// <summary>
        /// Should this string be sent using the current encoding (<see cref="IsAnsi"/> = false) or as ASCII (<see cref="IsAnsi"/> = true)?
        /// </summary>
        public bool IsAnsi { get; set; }

        /// <summary>
        /// Should this string be sent as a fixed-length string, padding the value as necessary? (n/a to all db providers)
        /// </summary>
        public bool IsFixedLength { get; set; }

        /// <summary>
        /// The length of the string, use -1 for unbounded (though note that SQL Server may be unhappy with this for values over 4000 characters)
        /// </summary>
        public int Length { get; set; }

        /// <summary>
        /// The value being stored
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Add the parameter to the command... internal use only
        /// </summary>
        /// <param name="command"></param>
        /// <param name="name"></param>
        public void AddParameter(IDbCommand command, string name)
        {
            // A fixed-length type needs a size to pad to, so IsFixedLength with the unbounded
            // Length of -1 is rejected before any parameter is created.
            if (IsFixedLength && Length == -1)
            {
                throw new InvalidOperationException("If specifying IsFixedLength,  a Length must also be specified");
            }
            var param = command.CreateParameter();
            param.ParameterName = name;
            // A null Value is sent as DBNull.Value, so the database receives SQL NULL.
            param.Value = (object)Value ?? DBNull.Value;

            // An unbounded string of up to 4000 characters is sized at 4000. For example, a
            // 12-character value with Length -1 gets Size 4000, while a 5000-character value or a
            // null value keeps Size -1. An explicit Length is always used as given.
            if (Length == -1 && Value != null && Value.Length <= 4000)
            {
                param.Size = 4000;
            }
            else
            {
                param.Size = Length;
            }
            // IsAnsi chooses between the Ansi and Unicode types, and IsFixedLength chooses the
            // fixed variant, which gives four possible DbTypes.
            param.DbType = IsAnsi
                                   ? (IsFixedLength ? DbType.AnsiStringFixedLength : DbType.AnsiString)
                                   : (IsFixedLength ? DbType.StringFixedLength : DbType.String);

            command.Parameters.Add(param);
        }
    }
}
