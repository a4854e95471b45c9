/*
 * Uses the default select options unchanged, giving stylesheet selectors their own model type.
 */
namespace Gallerel.WebClientCore.Models.Parts.Select2
{
    public class StylesheetPart : DefaultPart
    {
      
    }
}
