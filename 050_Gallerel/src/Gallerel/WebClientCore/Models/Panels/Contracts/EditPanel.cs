/*
 * Adds the JS manager and the remove action used by editable panels.
 */
namespace Gallerel.WebClientCore.Models.Panels.Contracts
{
    public abstract class EditPanel : BasePanel
    {
        public string JSManager { get; set; }

        public string RemoveButtonAction { get; set; }
    }
}
