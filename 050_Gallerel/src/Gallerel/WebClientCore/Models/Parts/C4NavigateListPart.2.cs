namespace Gallerel.WebClientCore.Models.Parts;

/// <summary>
/// Optional indentation and Angular <c>ng-repeat</c> source for navigate lists.
/// Let Angular bind <c>ng-repeat</c> with <c>Collection</c>.
/// </summary>
public class C4NavigateListPart
{
    /// <summary>
    /// Indents the list body (child tree navigation).
    /// </summary>
    public bool Indent { get; set; }

    /// <summary>
    /// Collection expression for <c>ng-repeat</c>. The consume site owns the binding.
    /// </summary>
    public string Collection { get; set; } = string.Empty;
}
