/*
 * Creates an IMsmqClient for a given queue path string.
 */
namespace Gallerel.Agent.MessageQueue.Services.Msmq;

public interface IMsmqClientFactory
{
    IMsmqClient Create(string path);
}
