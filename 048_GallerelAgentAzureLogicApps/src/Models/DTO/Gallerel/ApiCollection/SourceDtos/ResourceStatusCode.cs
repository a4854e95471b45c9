namespace Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos;
   
/// <summary>
/// Enum ResourceStatusCode
/// </summary>
public enum ResourceStatusCode
{
    /// <summary>
    /// The ok
    /// </summary>
    OK,
    /// <summary>
    /// The warning
    /// </summary>
    WARNING,
    /// <summary>
    /// The error
    /// </summary>
    ERROR,
    /// <summary>
    /// The unavailable
    /// </summary>
    UNAVAILABLE
}
