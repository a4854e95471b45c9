/*
 * Looks up a city's temperature in a fixed table of three cities built with each instance; nothing
 * changes the table afterwards.
 */
namespace Gallerel.Agent.PickupService.Services;

public class TemperatureService
{
    private readonly CityTemperature[] _cities = new[]
    {
            new CityTemperature { City = "Karlstad", Temperature = 31 },
            new CityTemperature { City = "Askersund", Temperature = 26 },
            new CityTemperature { City = "Malmö", Temperature = 15 }
        };

    /// <summary>
    /// Matches names case-insensitively by ordinal comparison, so "malmö" finds Malmö (15); an
    /// unknown or null name gives null, not an exception.
    /// </summary>
    public int? GetTemperature(string city)
    {
        return _cities
            .FirstOrDefault(c => c.City.Equals(city, StringComparison.OrdinalIgnoreCase))?.Temperature;
    }
}

public class CityTemperature
{
    public string City { get; set; }
    public int Temperature { get; set; }
}
