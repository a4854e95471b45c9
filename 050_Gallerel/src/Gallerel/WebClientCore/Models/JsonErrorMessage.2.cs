/*
 * Pairs a short error message with its longer detail text.
 */
namespace Gallerel.WebClientCore.Models
{
    public class JsonErrorMessage
    {
        public string Message { get; set; }
        public string MessageDetail { get; set; }
    }
}
