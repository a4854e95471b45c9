/*
 * Request body carrying a new status text for an assistance impact.
 */
namespace Gallerel.WebAPICore.ApiControllers.Dtos
{
    public class C4DiagramAssistanceImpactStatusUpdateDto
    {
        public string Status { get; set; } = string.Empty;
    }
}
