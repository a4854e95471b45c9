using Gallerel.Libraries.Model.Log;
using System;

namespace Gallerel.Libraries.Model.Api.v1_0
{
    /// <summary>
    /// Class LogAuditCount
    /// </summary>
    public class LogAuditCount
    {        
        /// <summary>
        /// Gets or sets the level.
        /// </summary>
        /// <value>The level.</value>
        public int Level
        {
            // Numeric view of LogAuditLevel.
            get
            {
                return (int)this.LogAuditLevel;
            }

            set
            {
                // Parses the number's text. Enum.Parse accepts a numeric string even when no
                // member has that value, so for example 99 is stored as an undefined level rather
                // than rejected.
                this.LogAuditLevel = (LogAuditLevel)Enum.Parse(typeof(LogAuditLevel), value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="LogAuditHelper.LogAuditLevel">Level</see>
        /// </summary>
        /// <value>
        /// The level.
        /// </value>
        public LogAuditLevel LogAuditLevel { get; set; }

        /// <summary>
        /// Gets or sets the count.
        /// </summary>
        /// <value>The count.</value>
        public int Count { get; set; }
    }
}
