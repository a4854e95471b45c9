/*
 * Holds the text shown when a required field is empty; the parameterless constructor leaves
 * Required null.
 */
using Gallerel.Agent.Core.Abstractions;
using Gallerel.Agent.Core.AutoFields.Messages.Interfaces;

namespace Gallerel.Agent.Core.AutoFields.Messages
{
    public class MessageRequired : IMessage
    {
        public MessageRequired()
        {
            
        }

        public MessageRequired(string messageToShow)
        {
            Required = messageToShow;
        }

        public string Required { get;set; }

    }
}
