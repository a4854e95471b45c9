/*
 * Adds an icon helper name to the select director options.
 */
namespace Gallerel.WebClientCore.Models.Parts.Filters
{
    public class CustomMetaDataTypePart : Base.SelectDirectorPart
    {
        public string IconHelper { get; set; }
    }
}
