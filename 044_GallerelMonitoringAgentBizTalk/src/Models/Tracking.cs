/*
 * Holds the tracking options of one port, or of a service, as plain flags for display. The flag
 * groups cover message bodies before or after each pipeline, promoted properties before or after
 * the receive and send pipelines, and orchestration events, plus direction and routing of failed
 * messages. ReceiveLocations is null unless the caller assigns it.
 */
using Gallerel.MonitoringAgent.BizTalk.ViewModels;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.BizTalk.Models
{
    public class Tracking : PropertyObject
    {
        public string PortName { get; set; }
        public bool IsTwoWay { get; set; }
        public bool IsSend { get; set; }
        public bool RouteFailedMessage { get; set; }

        public bool AfterReceivePipeline { get; set; }
        public bool AfterSendPipeline { get; set; }
        public bool BeforeReceivePipeline { get; set; }
        public bool BeforeSendPipeline { get; set; }
        public bool BeforeOrchestrationProcessing { get; set; }
        public bool AfterOrchestrationProcessing { get; set; }

        public bool TrackPropertiesAfterReceivePipeline { get; set; }
        public bool TrackPropertiesAfterSendPipeline { get; set; }
        public bool TrackPropertiesBeforeReceivePipeline { get; set; }
        public bool TrackPropertiesBeforeSendPipeline { get; set; }



        public bool IncomingMessages { get; set; }
        public bool OutgoingMessages { get; set; }
        public bool OrchestrationStartAndEnd { get; set; }
        public bool MessageSendAndReceive { get; set; }
        public bool ShapeStartAndEnd { get; set; }

        public List<ReceiveLocationViewModel> ReceiveLocations { get; set; }
    }
}
