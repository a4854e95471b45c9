/*
 * Describes one export button: its show and if conditions, the Angular id expression and the
 * plural export type. One constructor takes these values directly; the other derives all of them
 * from a single item name.
 */
using Gallerel.WebClientCore.Models.Parts.Base;

namespace Gallerel.WebClientCore.Models.Parts;

public class ExportButtonPart : BasePart
{
    public ExportButtonPart(string ngShow, string id, string type, bool partOfDropdown = false, string? ngIf = null)
    {
        NgShow = ngShow;
        NgId = id;
        Type = type;
        NgIf = ngIf;
        PartOfDropdown = partOfDropdown;
    }

    /// <summary>
    /// Example with itemName "contract": NgShow is "!contract.IsDeleted", NgId is
    /// "contract.ContractId", Type is "Contracts", and NgIf is "!addcontract" unless the button is
    /// part of a dropdown. The name needs at least one character.
    /// </summary>
    public ExportButtonPart(string itemName, bool partOfDropdown = false)
    {
        NgShow = "!" + itemName + ".IsDeleted";
        Type = itemName[0].ToString().ToUpperInvariant() + itemName[1..];
        NgId = itemName + "." + Type + "Id";
        Type += "s";
        NgIf = partOfDropdown ? null : "!add" + itemName;
        PartOfDropdown = partOfDropdown;
    }

    public string NgShow { get; set; }
    public string NgId { get; set; }
    public string Type { get; set; }
    public string? NgIf { get; set; }
    public bool PartOfDropdown { get; set; }
    /// <summary>
    /// Empty when NgIf is null or whitespace, so the view can always write this value.
    /// </summary>
    public string NgIfHtml => !string.IsNullOrWhiteSpace(NgIf) ? "ng-if=\"" + NgIf + "\"" : "";
}
