/*
 * Gives a custom metadata editor view its parent id, the repository type being edited and the
 * create/modify permission.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebClientCore.Models
{
    public class CustomMetaDatasEditorViewModel
    {
        public string ParentNameId { get; set; }

        public CustomMetaDataRepositoryTypes CurrentRepositoryType { get; set; }

        public PermittedCreateOrModify PermittedCreateOrModify { get; set; }

        /// <summary>
        /// Exposes the same repository type as its underlying integer, derived on every read.
        /// </summary>
        public int RepositoryTypeBit => (int)CurrentRepositoryType;
    }
}
