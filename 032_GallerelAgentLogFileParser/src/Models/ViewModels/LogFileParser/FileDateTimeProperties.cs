using System;

namespace Gallerel.Agent.LogFileParser.Models.ViewModels.LogFileParser
{
    /// <summary>
    /// Datetime informaion for a file.
    /// </summary>
    public abstract class FileDateTimeProperties
    {
        /// <summary>
        /// Creationtime formatted (Formatted string).
        /// </summary>
        public string CreationTime
        {
            // In a custom format string Z is just a literal letter. The value is not converted, so
            // the suffix holds only for UTC values; an unset value prints 0001-01-01
            // 00:00:00.000Z.
            get { return CreationDateTime.ToString("yyyy-MM-dd HH:mm:ss.fffZ"); }
        }

        /// <summary>
        /// Creationtime formatted (Formatted string).
        /// </summary>
        public string CreationTimeUTC
        {
            get { return "UTC: " + CreationTime; }
        }

        /// <summary>
        /// Creationtime.
        /// </summary>
        public DateTime CreationDateTime { get; set; }

        /// <summary>
        /// Modified formatted (Formatted string).
        /// </summary>
        public string ModifiedTime
        {
            // Same format and same rule as CreationTime.
            get { return ModifiedDateTime.ToString("yyyy-MM-dd HH:mm:ss.fffZ"); }
        }

        /// <summary>
        /// Modified formatted (Formatted string).
        /// </summary>
        public string ModifiedTimeUTC
        {
            get { return "UTC: " + ModifiedTime; }
        }

        /// <summary>
        /// Modified.
        /// </summary>
        public DateTime ModifiedDateTime { get; set; }
    }
}
