/*
 * Gives simulated readings for a fixed table of cities, matched by name without regard to case.
 * Each call adds a fresh random offset to the city's base temperature. GetTemperature returns that
 * sum, and GetFloodData turns a separate draw into one of two status strings. Unknown names give
 * null from both methods.
 */
using System.Linq;
namespace Gallerel.Agent.Azure.Services
{
    public class TemperatureService(Random random)
    {
        public const string FloodWarningStatus = "Flood Warning";
        public const string NoFloodRiskStatus = "No risk of flooding";

        private readonly Random _random = random;
        private readonly CityTemperature[] _cities = [
            new() {City ="Karlstad", Temperature = 31 },
            new() {City ="Askersund", Temperature = 26 },
            new() {City ="Malmö", Temperature = 15 },
            new() {City ="Sunne", Temperature = 31 },
            new() {City ="Östra Ämtervik", Temperature = 26 },
            new() {City ="hej", Temperature = 15 },
            ];

        public int? GetTemperature(string cityName)
        {
            var city = _cities.FirstOrDefault(c => c.City.Equals(cityName, StringComparison.OrdinalIgnoreCase));

            if (city == null)
            {
                return null;
            }

            // The upper bound of Next is exclusive, so the offset runs from -7 to 2; a base of 31
            // yields 24 to 33.
            var offset = _random.Next(-7, 3);

            return city.Temperature + offset;
        }

        internal string? GetFloodData(string cityName)
        {
            var city = _cities.FirstOrDefault(c => c.City.Equals(cityName, StringComparison.OrdinalIgnoreCase));
            if (city == null)
            {
                return null;
            }

            var offset = _random.Next(-7, 3);

            // A base of 31 gives a warning for offsets -2 to 2, five of ten values. Bases of 26
            // and 15 never exceed 28.
            if (city.Temperature + offset <= 28)
            {
                return NoFloodRiskStatus;
            }

            return FloodWarningStatus;
        }
    }

    public class CityTemperature
    {
        public required string City { get; set; }
        public int Temperature { get; set; }
    }
}
