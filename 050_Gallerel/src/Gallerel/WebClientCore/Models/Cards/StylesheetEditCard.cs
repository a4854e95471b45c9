/*
 * Standard edit card with one flag for the stylesheets-in-message-types alert.
 */
namespace Gallerel.WebClientCore.Models.Cards
{
public class StylesheetEditCard : StandardEditCard
{
    public bool ShowStylesheetsInMessageTypesAlert { get; set; }
}
}
