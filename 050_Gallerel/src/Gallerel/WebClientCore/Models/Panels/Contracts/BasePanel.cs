/*
 * Shared base for panels: a title, an ng-show expression and a position.
 */
namespace Gallerel.WebClientCore.Models.Panels.Contracts
{
    public abstract class BasePanel
    {
        public string Title { get; set; }

        public string PanelNgShow { get; set; }

        /// <summary>
        /// Center|Top|Right
        /// </summary>
        public PanelPosition Position { get; set; }
    }
}
