/*
 * Holds ids, labels and JavaScript handler names for the repository custom values modal; the
 * confirm and cancel click handlers are required at creation.
 */
using Gallerel.WebClientCore.Models.Modals.Contracts;
using Gallerel.WebClientCore.Models.Parts;

namespace Gallerel.WebClientCore.Models;

public class RepositoryCustomValuesModal
{
   public string RepositoryCustomValuesModalId { get; set; } = null!;

   public string AriaLabelledBy { get; set; } = null!;

   public string Title { get; set; } = null!;

   public string Description { get; set; } = null!;

   public string JSManager { get; set; } = null!;

   public required string ConfirmClick { get; set; }

   public required string CancelClick { get; set; }
}
