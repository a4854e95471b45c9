namespace Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos;
   
/// <summary>
/// Enum SourceExtensions
/// </summary>
[Flags]
public enum SourceExtensions
{
    /// <summary>
    /// The none
    /// </summary>
    None        = 0,

    /// <summary>
    /// The metrics
    /// </summary>
    Metrics     = 1 << 0,

    /// <summary>
    /// The dynamic values
    /// </summary>
    DynamicValues = 1 << 1
}
