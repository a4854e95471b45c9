/*
 * Adds an element id, a quick-add switch and the create/modify permission to the default select
 * options.
 */
namespace Gallerel.WebClientCore.Models.Parts.Select2
{
    public class DefaultQuickAddPart : DefaultPart
    {
        public string Id { get; set; } = string.Empty;

        public bool QuickAdd { get; set; }

        public PermittedCreateOrModify PermittedCreateOrModify { get; set; }
    }
}
