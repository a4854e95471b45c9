/*
 * A queue message summary extended with its body text.
 */
namespace Gallerel.Libraries.Azure.Models.Storage
{
    public class ReceivedMessage : Message
    {
        public string Body { get; set; }
    }
}
