/*
 * Common settings inherited by every card model: title, icon, and the NgShow and NgShowCardBody
 * expression strings.
 */
namespace Gallerel.WebClientCore.Models.Cards.Contracts;

/// <summary>
/// Card definition.
/// </summary>
public abstract class BaseCard
{
    /// <summary>
    /// Title of the card.
    /// </summary>
    public string Title { get; set; }

    /// <summary>
    /// Icon of the card.
    /// </summary>
    public string Icon { get; set; } = string.Empty;
    
    public string NgShow { get; set; }
    
    /// <summary>
    /// Defaults to the literal string "true", while NgShow has no default and stays null.
    /// </summary>
    public string NgShowCardBody { get; set; } = "true";
}
