using System;

namespace Gallerel.MonitoringAgent.BizTalk.Models.Database
{
    /// <summary>
    /// Contains a suspended message comment
    /// </summary>
    public class Comment
    {
        /// <summary>
        /// Gets or sets the instance identifier.
        /// </summary>
        /// <value>
        /// The instance identifier.
        /// </value>
        public Guid SuspendedInstanceId { get; set; }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the created by.
        /// </summary>
        /// <value>
        /// The created by.
        /// </value>
        public string CreatedBy { get; set; }

        /// <summary>
        /// Gets or sets the created.
        /// </summary>
        /// <value>
        /// The created.
        /// </value>
        public DateTimeOffset Created { get; set; }

        /// <summary>
        /// Gets the created formatted.
        /// </summary>
        /// <value>
        /// The created formatted.
        /// </value>
        public string CreatedFormatted
        {
            get
            {
                // Uses the DateTime part only, so the offset is dropped: "o" then prints an
                // unspecified kind with no zone, e.g. 2020-01-02T03:04:05.0000000 even when the
                // value was +02:00.
                return Created.DateTime.ToString("o");
            }
        }

        /// <summary>
        /// Gets the created formatted UTC.
        /// </summary>
        /// <value>
        /// The created formatted UTC.
        /// </value>
        public string CreatedFormattedUTC
        {
            get
            {
                // Despite the name no UTC conversion happens; this is the same wall-clock time as
                // Created, formatted with the current culture's default pattern.
                return Created.DateTime.ToString();
            }
        }
    }
}
