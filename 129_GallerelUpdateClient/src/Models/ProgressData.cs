/*
 * Carries a progress percentage and the name of the current part.
 */
namespace Gallerel.UpdateClient.Models
{
    public class ProgressData
    {
        public int Percent { get; set; }
        public string CurrentPart { get; set; }
    }
}
