/*
 * Holds one flag for the C4 export dropdown: whether it includes print.
 */
namespace Gallerel.WebClientCore.Models.Parts;

public class C4ExportDropdownPart
{
    public bool IncludePrint { get; set; }
}
