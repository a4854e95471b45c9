/*
 * Describes one filter condition as property, operator, value and grouping strings keyed by an id,
 * along with a validity flag.
 */
using System;
using System.Xml.Serialization;

namespace Gallerel.MonitoringAgent.BizTalk.Models.BizTalk
{
    public class FilterProperty
    {
        public string GroupBy { get; set; }

        public Guid Id { get; set; }
        public string Operator { get; set; }
        public string Property { get; set; }

        public string Value { get; set; }

        public string IsValidIcon
        {
            get
            {
                if (!IsValid)
                {
                    return "far fa-fw fa-triangle-exclamation text-warning";
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Starts true, so a new condition shows no warning icon class until it is marked invalid.
        /// </summary>
        public bool IsValid { get; set; } = true;
    }
}
