/*
 * On the first call, builds a list of StandardTimeZone entries from the operating system's time
 * zones, copying each zone's standard name, display name, base offset and daylight-saving flag,
 * and caches it in a static field.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Models.Generic.Base.TimeZones
{
    public static class DefaultTimeZones
    {
        private static List<StandardTimeZone> _defaultTimeZones;

        public static List<StandardTimeZone> GetDefaultTimeZones()
        {
            // Later calls return the same list instance, so any change a caller makes to it is
            // seen by every later caller.
            if (_defaultTimeZones != null)
                return _defaultTimeZones;

            _defaultTimeZones = new();

            foreach (var timeZone in TimeZoneInfo.GetSystemTimeZones())
            {
                _defaultTimeZones.Add(new StandardTimeZone(timeZone.StandardName, timeZone.DisplayName, timeZone.BaseUtcOffset, timeZone.SupportsDaylightSavingTime));
            }

            return _defaultTimeZones;
        }
    }
}
