/*
 * Ids for the preview and preview setup modals, a label target, a title, and OK, confirm and
 * cancel handler strings.
 */
namespace Gallerel.WebClientCore.Models;

public class StylesheetPreviewModal
{
    public string StylesheetPreviewSetupModalId { get; set; }
    public string StylesheetPreviewModalId { get; set; }
    public string AriaLabelledBy { get; set; }
    public string Title { get; set; }
    public string OkClick { get; set; }

    public string ConfirmClick { get; set; }
    public string CancelClick { get; set; }
}
