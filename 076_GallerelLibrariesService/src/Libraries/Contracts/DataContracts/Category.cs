/*
 * A category a Source lists; Resource.CategoryId refers to its CategoryId.
 */
namespace Gallerel.Libraries.Contracts.DataContracts
{
    public class Category
    {
        public int CategoryId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
