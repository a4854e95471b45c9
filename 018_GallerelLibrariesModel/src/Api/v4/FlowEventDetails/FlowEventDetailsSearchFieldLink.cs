using Newtonsoft.Json;

namespace Gallerel.Libraries.Model.Api.v4.FlowEventDetails
{
    /// <summary>
    /// Holds information linked to Event Details search field.
    /// </summary>
    public class FlowEventDetailsSearchFieldLink
    {
        /// <summary>
        /// Nullable so a link without a stored id can still be sent.
        /// </summary>
        public int? SearchFieldLinkId { get; set; }

        /// <summary>
        /// Excluded from JSON. The owning field already carries SearchFieldId.
        /// </summary>
        [JsonIgnore]
        public int SearchFieldId { get; set;}
        public string Name { get; set;}
        public string Description { get;set;}
        public string WebSite { get; set;}
    }
}
