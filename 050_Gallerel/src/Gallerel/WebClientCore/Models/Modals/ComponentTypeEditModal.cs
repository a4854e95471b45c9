namespace Gallerel.WebClientCore.Models.Modals
{
    /// <summary>
    /// Shared modal for editing the component type of groups and connectors.
    /// </summary>
    /// <remarks>Called by the landscape canvas (for groups/connectors) and the detail page of a standalone connector.</remarks>
    public class ComponentTypeEditModal
    {
        /// <summary>
        /// The DOM id used by the shared modal component.
        /// </summary>
        public string ModalId { get; set; } = "ComponentTypeEditModal";

        /// <summary>
        /// Optional opt-in flag to make the modal window draggable (today only used by the landscape canvas caller).
        /// </summary>
        public bool Draggable { get; set; }
    }
}
