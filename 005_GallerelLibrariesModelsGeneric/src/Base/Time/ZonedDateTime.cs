/*
 * Pairs a DateTime with a DateTimeZone; no conversion happens between them.
 */
using System;

namespace Gallerel.Libraries.Models.Generic.Base.Time
{
    public class ZonedDateTime
    {
        public DateTime DateTime { get; set; }
        public DateTimeZone Zone { get; set; }
    }
}
