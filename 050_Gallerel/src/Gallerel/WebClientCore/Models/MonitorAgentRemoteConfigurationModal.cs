/*
 * Modal id, aria label target, title and JSManager name for a remote configuration modal.
 */
namespace Gallerel.WebClientCore.Models;

public class MonitorAgentRemoteConfigurationModal
{
    public string SourceRemoteConfigurationModalId { get; set; }
    public string AriaLabelledBy { get; set; }
    public string Title { get; set; }
    public string JSManager { get; set; }
}
