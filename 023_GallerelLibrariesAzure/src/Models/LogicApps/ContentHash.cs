/*
 * Algorithm name and hash value of linked input or output content.
 */
namespace Gallerel.Libraries.Azure.Models.LogicApps
{
    internal class ContentHash
    {
        public string algorithm { get; set; }
        public string value { get; set; }
    }
}
