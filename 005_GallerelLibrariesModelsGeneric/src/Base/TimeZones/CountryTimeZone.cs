/*
 * Associates a country name and its ISO 3166 code with one StandardTimeZone. All three are set by
 * the constructor and stay writable afterwards.
 */
namespace Gallerel.Libraries.Models.Generic.Base.TimeZones
{
    public class CountryTimeZone
    {
        public CountryTimeZone(string country, string iso3166, StandardTimeZone standardTimeZone)
        {
            Country = country;
            ISO3166 = iso3166;
            StandardTimeZone = standardTimeZone;
        }

        public string Country { get; set; }
        /// <summary>
        /// ISO 3166 abbreviation
        /// </summary>
        public string ISO3166 { get; set; }

        public StandardTimeZone StandardTimeZone { get; set; }
    }
}
