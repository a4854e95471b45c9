/*
 * Adds a filter expression and an icon helper name to the default select options.
 */
namespace Gallerel.WebClientCore.Models.Parts.Select2
{
    public class CustomMetaDataTypePart : DefaultPart
    {
        public string Filter { get; set; }

        public string IconHelper { get; set; }
    }
}
