/*
 * Holds the setup and preview modal ids, a label and a title for a stylesheet preview; the OK,
 * confirm and cancel click handler strings are required when creating an instance.
 */
using Gallerel.WebClientCore.Models.Modals.Contracts;
using Gallerel.WebClientCore.Models.Parts;

namespace Gallerel.WebClientCore.Models;

public class StylesheetPreviewModal
{
   public string StylesheetPreviewSetupModalId { get; set; } = null!;

   public string StylesheetPreviewModalId { get; set; } = null!;

   public string AriaLabelledBy { get; set; } = null!;

   public string Title { get; set; } = null!;

   public required string OkClick { get; set; }

   public required string ConfirmClick { get; set; }

   public required string CancelClick { get; set; }
}
