/*
 * Holds the find session key and scope wording for the editor find bar.
 */
namespace Gallerel.WebClientCore.Models.Parts;

public class EditorFindBarPart
{
    /// <summary>
    /// Identifies the find session this bar connects to. MVC pages default to
    /// <c>"editorFind"</c>, while C4-set keeps its legacy session keys.
    /// </summary>
    public string Session { get; set; } = "editorFind";

    /// <summary>
    /// Defaults to the phrase "this editor". Callers override it for other targets.
    /// </summary>
    public string Scope { get; set; } = "this editor";
}
