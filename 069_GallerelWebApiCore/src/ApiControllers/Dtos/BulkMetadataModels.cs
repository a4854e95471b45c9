/*
 * Id-list request bodies; Ids is required at construction, and the bulk variant adds one document
 * profile id.
 */
using System.Collections.Generic;

namespace Gallerel.WebApiCore.ApiControllers.Dtos
{
    public class IdListRequestDto
    {
        public required List<int> Ids { get; set; }
    }

    public sealed class BulkArticleDocumentProfileRequestDto : IdListRequestDto
    {
        public int DocumentProfileId { get; set; }
    }
}
