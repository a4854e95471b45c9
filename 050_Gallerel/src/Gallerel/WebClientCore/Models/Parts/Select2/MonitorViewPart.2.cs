using Gallerel.WebClientCore.Models.Parts.Filters.Base;

namespace Gallerel.WebClientCore.Models.Parts.Select2
{
    /// <summary>
    /// Select2 picker for monitor views.
    /// </summary>
    public class MonitorViewPart : DefaultPart
    {
        /// <summary>A filter if applicable. Options: messagebodyfilter, messagecontextfilter or monitoraliasfilter. Example: Filter="messagebodyfilter"</summary>
        public string Filter { get; set; }
    }
}
