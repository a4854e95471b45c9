/*
 * Pairs a string of data with the filename it is delivered under.
 */
namespace Gallerel.WebClientCore.Models
{
    public class DownloadModel
    {
        public string Data { get; set; }

        public string Filename { get; set; }
    }
}
