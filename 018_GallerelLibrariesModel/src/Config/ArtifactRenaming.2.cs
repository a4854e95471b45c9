/*
 * Plain holder that pairs a search field, event detail and repository with a Value and a
 * DisplayFieldType. StringLength limits Value to 256 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Model.Config
{
    public class ArtifactRenaming
    {
        // Default constructor;
        public ArtifactRenaming() { }

        public SearchField SearchField { get; set; }

        public EventDetail EventDetail { get; set; }

        public Repository Repository { get; set; }

        [StringLength(256)]
        public string Value { get; set; }

        public DisplayFieldType DisplayFieldType { get; set; }
    }
}
