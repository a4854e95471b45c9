using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.WebApiCore.ApiControllers
{
    /// <summary>
    /// Request to link an article with an entity.
    /// </summary>
    public class AddArticleLinkRequest
    {
        /// <summary>
        /// Gets or sets the entity type.
        /// </summary>
        public ArticleLinkEntityType EntityType { get; set; }

        /// <summary>
        /// Gets or sets the entity ID.
        /// </summary>
        public int EntityId { get; set; }
    }
}
