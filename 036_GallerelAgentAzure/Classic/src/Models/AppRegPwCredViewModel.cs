/*
 * Display-only data for one credential: name, dates, hint, key id and status.
 */
namespace Gallerel.Agent.Azure.Models
{
    using System;

    public class AppRegPwCredViewModel
    {
        public string DisplayName { get; set; }
        /// <summary>
        /// Held as text, unlike the nullable DateTimeOffset start.
        /// </summary>
        public string EndDateTime { get; set; }
        public string Hint { get; set; }
        public string KeyId { get; set; }
        public DateTimeOffset? StartDateTime { get; set; }
        public string Status { get; set; }
        public int StatusCode { get; set; }
    }
}
