/*
 * Ids, title, description, a JSManager name and confirm and cancel handler strings for the custom
 * values modal.
 */
namespace Gallerel.WebClientCore.Models;

public class RepositoryCustomValuesModal
{
    public string RepositoryCustomValuesModalId { get; set; }
    public string AriaLabelledBy { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }

    public string JSManager { get; set; }
    public string ConfirmClick { get; set; }
    public string CancelClick { get; set; }
}
