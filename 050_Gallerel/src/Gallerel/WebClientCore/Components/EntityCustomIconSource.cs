namespace Gallerel.WebClientCore.Components;

/// <summary>Where an entity's icon comes from (the API sends the number: IconSourceType's, 018).</summary>
public enum EntityCustomIconSource
{
    FontAwesomeIcon = 1,
    AzureIcon = 2,
    CustomIcon = 3,
    MermaidDiagram = 4
}
