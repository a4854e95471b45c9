/*
 * Config item for a named article tag. GetItemId returns the nullable ArticleTagId and the item
 * reports ConfigItemTypes.ArticleTag. Name is required by data-annotation validation.
 */
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Article Tag connection. Connect Articles to Tags.
    /// </summary>
    [Serializable()]
    public class ArticleTag : ConfigActiveDeletedItem
    {
        public int? ArticleTagId { get; set; }

        [Required]
        public string Name { get; set; }

        public override int? GetItemId()
        {
            return ArticleTagId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.ArticleTag;
        }
    }
}
