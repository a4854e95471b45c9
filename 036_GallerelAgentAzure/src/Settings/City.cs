/*
 * Plain settings class for one city, with mutable properties and no logic.
 */
namespace Gallerel.Agent.Azure.Settings;

public class City {

    public Guid ConfigurationId { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Nullable, so an unset interval stays null instead of defaulting to zero.
    /// </summary>
    public int? IntervalInSeconds { get; set; }
    public int TemperatureError { get; set; }
    public int TemperatureWarning { get; set; }
}
