/*
 * Standard edit card with one flag, WarnOnMissingMonitorView, defaulting to false.
 */
namespace Gallerel.WebClientCore.Models.Cards
{
public class ResourceEditCard : StandardEditCard
    {
        public bool WarnOnMissingMonitorView { get; set; }
    }
}
