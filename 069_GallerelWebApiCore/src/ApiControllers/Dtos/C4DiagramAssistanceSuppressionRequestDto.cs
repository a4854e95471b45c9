/*
 * Request body for suppressing a diagram assistance rule by RuleId, with nullable diagram and
 * repository entity ids, a suppression type, optional reason and optional UTC expiry.
 */
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.WebAPICore.ApiControllers.Dtos
{
    public class C4DiagramAssistanceSuppressionRequestDto
    {
        public int? C4DiagramId { get; set; }
        public string RuleId { get; set; } = string.Empty;
        public int? RepositoryEntityType { get; set; }
        public int? RepositoryEntityId { get; set; }
        public C4DiagramAssistanceSuppressionType SuppressionType { get; set; }
        public string? Reason { get; set; }
        public DateTime? ExpiresUtc { get; set; }
    }
}
