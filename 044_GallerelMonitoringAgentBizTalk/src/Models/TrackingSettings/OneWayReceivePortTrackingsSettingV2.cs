/*
 * Describes automatic tracking settings for BizTalk ports: per-port flag classes say whether
 * message bodies and properties are tracked before and after the receive or send pipeline, and
 * container classes group lists of them under a shared Enabled switch and description. Every
 * tracking flag defaults to true, so an object built without values tracks at every stage.
 */
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.BizTalk.Models.TrackingSettings
{
    public class OneWayReceivePortTrackingsSetting : AutomaticTrackingSettingsBase
    {
        public bool BeforeReceivePipeline { get; set; } = true;
        public bool AfterReceivePipeline { get; set; } = true;
        public bool TrackPropertiesBeforeReceivePipeline { get; set; } = true;
        public bool TrackPropertiesAfterReceivePipeline { get; set; } = true;
    }

    public class OneWaySendPortTrackingsSetting : AutomaticTrackingSettingsBase
    {
        public bool BeforeSendPipeline { get; set; } = true;
        public bool AfterSendPipeline { get; set; } = true;
        public bool TrackPropertiesBeforeSendPipeline { get; set; } = true;
        public bool TrackPropertiesAfterSendPipeline { get; set; } = true;
    }

    public class OneWayReceivePorts : BaseSettings
    {
        /// <summary>
        /// Not initialized here, so it stays null unless assigned or filled by deserialization.
        /// </summary>
        public List<OneWayReceivePortTrackingsSetting> Settings { get; set; }
    }

    public class OneWaySendPorts : BaseSettings
    {
        public List<OneWaySendPortTrackingsSetting> Settings { get; set; }
    }

    public class TwoWayReceivePorts : BaseSettings
    {
        public List<TwoWayReceivePortTrackingsSetting> Settings { get; set; }
    }

    public class TwoWaySendPorts : BaseSettings
    {
        public List<TwoWayReceivePortTrackingsSetting> Settings { get; set; }
    }

    /// <summary>
    /// Enabled has no initializer, so every container starts disabled.
    /// </summary>
    public abstract class BaseSettings
    {
        public bool Enabled { get; set; }

        public string Description { get; set; }
    }

    /// <summary>
    /// Inherits the four receive-pipeline flags and adds four send-pipeline flags, giving eight
    /// flags in all.
    /// </summary>
    public class TwoWayReceivePortTrackingsSetting : OneWayReceivePortTrackingsSetting
    {
        public bool BeforeSendPipeline { get; set; } = true;
        public bool AfterSendPipeline { get; set; } = true;
        public bool TrackPropertiesBeforeSendPipeline { get; set; } = true;
        public bool TrackPropertiesAfterSendPipeline { get; set; } = true;
    }
}
