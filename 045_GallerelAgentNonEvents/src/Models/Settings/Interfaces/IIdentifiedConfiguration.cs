namespace Gallerel.Agent.NonEvents.Models.Settings.Interfaces;

/// <summary>
/// Marks NonEvents configurations that must have a unique, non-zero identifier.
/// </summary>
public interface IIdentifiedConfiguration {
    /// <summary>
    /// Gets or sets the configuration identifier.
    /// </summary>
    Guid ConfigurationId { get; set; }
}
