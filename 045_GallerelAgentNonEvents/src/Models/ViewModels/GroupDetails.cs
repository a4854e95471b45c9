/*
 * Describes one group row of the events list. It holds the Fields and Values text, the status icon
 * and title, the time differences and the group's position. It also records whether clear time or
 * an ignore date excluded it, and lists its EventDetails rows.
 */
namespace Gallerel.Agent.NonEvents.Models.ViewModels
{
    public class GroupDetails
    {
        public bool ExcludedByClearTime { get; set; }
        public string ExcludedByIgnoreDate { get; set; } = string.Empty;
        public List<EventDetails> Events { get; set; } = new List<EventDetails>();
        public string Fields { get; set; } = string.Empty;
        public string Icon { get; set; } = string.Empty;
        public string IconTitle { get; set; } = string.Empty;
        public int Index { get; set; }
        public string Values { get; set; } = string.Empty;
        public string TimeDifference { get; set; } = string.Empty;
        public string TimeDifferenceTotal { get; set; } = string.Empty;
    }
}
