using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Core.BizTalk.Articles.Routing
{
    /// <summary>
    /// A page of BizTalk routes plus the facet counts for the UI drop-downs.
    /// </summary>
    public sealed class BizTalkRouteSearchResult
    {
        /// <summary>
        /// Total: number of routes matching the query (before paging).
        /// </summary>
        public int Total { get; set; }

        /// <summary>
        /// Skip: number of matching routes skipped (paging).
        /// </summary>
        public int Skip { get; set; }

        /// <summary>
        /// Take: page size that was applied.
        /// </summary>
        public int Take { get; set; }

        /// <summary>
        /// True when an operator supplied integration key pattern could not be used.
        /// </summary>
        public bool IntegrationKeyPatternInvalid { get; set; }

        /// <summary>
        /// Items: the matching routes on the requested page.
        /// </summary>
        public List<BizTalkRouteModel> Items { get; } = new List<BizTalkRouteModel>();

        /// <summary>
        /// IntegrationKeysByRouteId: integration key per route id for the routes on the page.
        /// </summary>
        public Dictionary<string, string> IntegrationKeysByRouteId { get; } = new Dictionary<string, string>(StringComparer.Ordinal);

        /// <summary>
        /// Applications: one facet value per publisher / subscriber application with its route count.
        /// </summary>
        public List<BizTalkRouteFacetValue> Applications { get; } = new List<BizTalkRouteFacetValue>();
        /// <summary>
        /// EntryPoints: one facet value per receive port with its route count.
        /// </summary>
        public List<BizTalkRouteFacetValue> EntryPoints { get; } = new List<BizTalkRouteFacetValue>();
        /// <summary>
        /// SubscriberTypes: one facet value per subscriber kind with its route count.
        /// </summary>
        public List<BizTalkRouteFacetValue> SubscriberTypes { get; } = new List<BizTalkRouteFacetValue>();
        /// <summary>
        /// Adapters: one facet value per inbound or outbound adapter involved in matching routes.
        /// </summary>
        public List<BizTalkRouteFacetValue> Adapters { get; } = new List<BizTalkRouteFacetValue>();
        /// <summary>
        /// MessageTypes: one facet value per message type with its route count.
        /// </summary>
        public List<BizTalkRouteFacetValue> MessageTypes { get; } = new List<BizTalkRouteFacetValue>();
        /// <summary>
        /// Properties: one facet value per filtered context property with its route count.
        /// </summary>
        public List<BizTalkRouteFacetValue> Properties { get; } = new List<BizTalkRouteFacetValue>();
        /// <summary>
        /// Statuses: one facet value per route status with its route count.
        /// </summary>
        public List<BizTalkRouteFacetValue> Statuses { get; } = new List<BizTalkRouteFacetValue>();
        /// <summary>
        /// IntegrationKeys: one facet value per integration key with its route count.
        /// </summary>
        public List<BizTalkRouteFacetValue> IntegrationKeys { get; } = new List<BizTalkRouteFacetValue>();
    }
}
