/*
 * Supplies the With Selected confirmation modals with an entity name and a delete note that switch
 * between singular and plural by the number of batch targets. Both counted values pass the Angular
 * expression Batch.targets.length to AngularSafeHtml.Counted together with a singular and a plural
 * text.
 */
using Gallerel.WebClientCore.Extensions;

namespace Gallerel.WebClientCore.Models.Parts.Tables
{
    /// <summary>
    /// Values for the With Selected confirmation modals: the counted labels and the controller's batch object.
    /// </summary>
    public class WithSelectedModalsPart
    {
        private const string DefaultDeleteNote = "They can be restored.";

        public WithSelectedModalsPart(string entityName, string entityNamePlural = null)
        {
            EntityName = entityName;
            // A null plural becomes the name plus "s", so "user" gives "users".
            EntityNamePlural = entityNamePlural ?? entityName + "s";
        }

        public string EntityName { get; }

        public string EntityNamePlural { get; }

        public string Batch { get; set; } = "batch";

        public bool ShowDeleteRestore { get; set; } = true;

        public string DeleteVerb { get; set; } = "Delete";

        /// <summary>The Soft Delete confirmation note, plural form.</summary>
        public string DeleteNote { get; set; } = DefaultDeleteNote;

        /// <summary>The singular form of the note.</summary>
        public string DeleteNoteSingular { get; set; }

        public string SelectDirector { get; set; } = "selectDirectorArticleTags";

        public string CountedEntityName => Counted(EntityName, EntityNamePlural);

        /// <summary>
        /// With the default note the singular form is "It can be restored."; a custom DeleteNote
        /// without DeleteNoteSingular is used for both forms.
        /// </summary>
        public string CountedDeleteNote => Counted(DeleteNoteSingular ?? (DeleteNote == DefaultDeleteNote ? "It can be restored." : DeleteNote), DeleteNote);

        private string Counted(string one, string many) => AngularSafeHtml.Counted(Batch + ".targets.length", one, many);

        public bool ShowTags { get; set; }

        public string ItemHref { get; set; } = string.Empty;
    }
}
