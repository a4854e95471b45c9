/*
 * Holds one endpoint's routing outcome and derives a building-block reference from the matched end
 * and the port name. The caller fills Routes through the getter-only list.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Core.BizTalk.Articles.Rendering;
using Gallerel.Libraries.Core.BizTalk.Articles.Routing;

namespace Gallerel.Libraries.Core.BizTalk.Articles
{
    /// <summary>
    /// The outcome of resolving one in-scope BizTalk endpoint through the routing engine:
    /// the end the endpoint matched at, its port and application, and the resolved routes.
    /// </summary>
    public sealed class BizTalkEndPointRouteSet
    {
        public BizTalkEndPointRouteEnd End { get; set; }
        public string PortName { get; set; } = string.Empty;
        public string ApplicationName { get; set; } = string.Empty;
        public List<BizTalkRouteModel> Routes { get; } = new();

        /// <summary>
        /// The reference of the building block article the exported coverage should point at:
        /// the receive or send port's own building block article for a port end, else the
        /// orchestration's when it has routes. Null when none applies or the port name is empty.
        /// </summary>
        public string? BuildingBlockReference =>
            End switch
            {
                BizTalkEndPointRouteEnd.Start => Reference(BizTalkBuildingBlockKind.ReceivePort),
                BizTalkEndPointRouteEnd.End => Reference(BizTalkBuildingBlockKind.SendPort),
                BizTalkEndPointRouteEnd.Orchestration when Routes.Count > 0 => Reference(BizTalkBuildingBlockKind.Orchestration),
                _ => null,
            };

        /// <summary>
        /// The reference is the kind's type code, a colon and the unchanged port name. For the End
        /// case with port "OrdersOut" it is the send-port code followed by ":OrdersOut".
        /// </summary>
        private string? Reference(BizTalkBuildingBlockKind kind) =>
            PortName.Length == 0 ? null : BizTalkGenerationKeys.TypeCode(kind) + ":" + PortName;
    }
}
