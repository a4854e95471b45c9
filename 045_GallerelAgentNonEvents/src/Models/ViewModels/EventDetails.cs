/*
 * Holds one event row inside a group as display-ready strings. MessageType and EndPoint stay
 * untyped objects, so whatever shape the caller assigns reaches the template unchanged. Every
 * string starts empty, never null.
 */
namespace Gallerel.Agent.NonEvents.Models.ViewModels
{
    public class EventDetails
    {
        public string EventIcon { get; set; } = string.Empty;
        public string EventIconTitle { get; set; } = string.Empty;
        public string LogDateTime { get; set; } = string.Empty;
        public string LogDateTimeUTC { get; set; } = string.Empty;
        public object MessageType { get; set; }
        public object EndPoint { get; set; }
        public string SearchFieldValue { get; set; } = string.Empty;
        public string IsMissing { get; set; } = string.Empty;
        public string Note { get; set; } = string.Empty;
        public string EventTimeDifference { get; set; } = string.Empty;
    }
}
