/*
 * Read-only snapshot of a time zone's name, display text, base UTC offset and daylight-saving
 * flag. The private setters mean that values fixed by the constructor cannot change from outside.
 */
using System;

namespace Gallerel.Libraries.Models.Generic.Base.TimeZones
{
    public class StandardTimeZone
    {
        public StandardTimeZone(string name, string description, TimeSpan utcOffset, bool supportsDaylightSavingTime)
        {
            Name = name;
            Description = description;
            UtcOffset = utcOffset;
            SupportsDaylightSavingTime = supportsDaylightSavingTime; 
        }

        public string Name { get; private set; }
        public string Description { get; private set; }
        public TimeSpan UtcOffset { get; private set; }
        public bool SupportsDaylightSavingTime { get; private set; }
    }
}
