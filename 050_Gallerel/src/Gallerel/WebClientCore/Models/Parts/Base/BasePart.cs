/*
 * Plain holder of an ng-model name and a display name, with no defaults.
 */
namespace Gallerel.WebClientCore.Models.Parts.Base
{
    public class BasePart
    {
        public string NgModel { get; set; }

        public string DisplayName { get; set; }
    }
}
