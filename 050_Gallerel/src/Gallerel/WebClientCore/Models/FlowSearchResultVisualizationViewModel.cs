/*
 * Holds a single integer Id for a row's visualization.
 */
using System.Web;

namespace Gallerel.WebClientCore.Models
{
    public class FlowSearchResultVisualizationViewModel
    {
        public int Id { get; set; }
    }
}
