namespace Gallerel.Libraries.Core.BizTalk.Articles.Rendering;

/// <summary>
/// Node shapes of a Mermaid flowchart.
/// </summary>
public enum MermaidShape
{
    /// <summary>[Rectangle]</summary>
    Box,

    /// <summary>[/Parallelogram/] receive location</summary>
    Parallelogram,

    /// <summary>{{Hexagon}} orchestration</summary>
    Hexagon,

    /// <summary>([Stadium]) the messagebox</summary>
    Stadium,

    /// <summary>[(Cylinder)] storage</summary>
    Cylinder,

    /// <summary>((Circle)) start and end of the orchestration design</summary>
    Circle,

    /// <summary>{Diamond} decision shape</summary>
    Diamond,

    /// <summary>[[Subroutine]] called orchestration or business rule, applied map</summary>
    Subroutine,
}
