/*
 * Settings for the tag management modal. Every value has a default, so a view can render it
 * without setup. Unless told otherwise, it uses the "batch.tags" manager, the article tags select
 * director and the "ManageTagsModal" id, with an empty entity name and item link.
 */
using Microsoft.AspNetCore.Html;
using Gallerel.WebClientCore.Extensions;

namespace Gallerel.WebClientCore.Models.Modals
{
    public class ManageTagsModal
    {
        /// <summary>
        /// staticBackdrop, true
        /// </summary>
        public string ModalId { get; set; } = "ManageTagsModal";

        /// <summary>
        /// "Articles", "Users",""
        /// </summary>
        public string EntityNamePlural { get; set; } = string.Empty;

        /// <summary>
        /// "batch.tags","manage.tags"",""
        /// </summary>
        public string Manager { get; set; } = "batch.tags";
        
        /// <summary>
        /// "selectDirectorArticleTags", selectDirectorTags
        /// </summary>
        public string SelectDirector { get; set; } = "selectDirectorArticleTags";

        /// <summary>
        /// "/usrgallerelserviceaccess.aspx?command.editservice=true&amp;servicename=xxx&amp;acl=yyy"
        /// </summary>
        public string ItemHref { get; set; } = string.Empty;
    }
}
