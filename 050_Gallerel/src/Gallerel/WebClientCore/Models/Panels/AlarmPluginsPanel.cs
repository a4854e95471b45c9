/*
 * Edit panel model for alarm plugins. It adds a modal id and a plural label to the JS manager and
 * remove action, and it has no IsReadOnly check.
 */
using Gallerel.WebClientCore.Models.Panels.Contracts;

namespace Gallerel.WebClientCore.Models.Panels
{
    public class AlarmPluginsPanel : EditPanel
    {
        /// <summary>
        /// ng-click direct.
        /// </summary>
        public string AlarmPluginsModalId { get; set; }

        /// <summary>
        /// Plural string of custom text.
        /// </summary>
        public string AlarmPlugins { get; set; }
    }
}
