namespace Gallerel.WebClientCore.Components;

/// <summary>Where an entity's icon comes from (the API sends the number).</summary>
public enum EntityCustomIconSource
{
    AzureIcon,
    CustomIcon,
    MermaidDiagram,
    FontAwesomeIcon
}
