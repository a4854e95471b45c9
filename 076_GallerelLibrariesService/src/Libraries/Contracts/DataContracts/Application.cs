/*
 * An application a Source lists; Resource.ApplicationId refers to its ApplicationId.
 */
namespace Gallerel.Libraries.Contracts.DataContracts
{
    public class Application
    {
        public int ApplicationId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
