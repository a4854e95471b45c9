namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// One diagram written or kept by an integration-landscape generation run.
/// </summary>
[Serializable]
public class C4ILGeneratedDiagramSummary
{
    public int DiagramId { get; set; }

    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Level label such as "L0", "L1", "L2", "L3" or "Dynamic".
    /// </summary>
    public string Level { get; set; } = string.Empty;

    /// <summary>
    /// The C4DiagramType value.
    /// </summary>
    public int DiagramType { get; set; }

    public bool WasCreated { get; set; }

    public bool WasKept { get; set; }
}
