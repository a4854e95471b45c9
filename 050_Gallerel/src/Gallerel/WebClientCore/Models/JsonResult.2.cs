/*
 * Reports a success flag together with an accompanying message.
 */
namespace Gallerel.WebClientCore.Models
{
    public class JsonResult
    {
        public bool Status { get; set; }
        public string Message { get; set; }
    }
}
