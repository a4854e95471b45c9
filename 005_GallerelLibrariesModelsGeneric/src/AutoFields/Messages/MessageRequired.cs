/*
 * Carries the text of a required-field message in Required. The parameterless constructor leaves
 * it null, and the property's JSON name is not overridden.
 */
using Newtonsoft.Json;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages.Interfaces;

namespace Gallerel.Libraries.Models.Generic.AutoFields.Messages
{
    public class MessageRequired : IMessage
    {
        public MessageRequired()
        {
        }

        public MessageRequired(string messageToShow)
        {
            this.Required = messageToShow;
        }

        public string Required { get; set; }
    }
}
