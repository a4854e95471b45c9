/*
 * Request body carrying a single Persist flag, false unless supplied.
 */
namespace Gallerel.WebAPICore.Models
{
    public class AutoLayoutRequest
    {
        public bool Persist { get; set; }
    }
}
