/*
 * Destination contract for a webhook, adding only the target Uri.
 */
namespace Gallerel.Libraries.Model.Api.v4.MessageControl.Interfaces
{
    public interface IDestinationWebhook : IDestinationBase
    {
        string Uri { get; set; }
    }
}
