/*
 * Opens an IMsmqClient for a given MSMQ queue path.
 */
namespace Gallerel.Agent.MessageQueue.Abstractions.Msmq
{
    public interface IMsmqClientFactory
    {
        IMsmqClient Create(string path);
    }
}
