/*
 * Request shape for one member of a C4 connector: direction, label, protocol, styling flags,
 * optional order and message type.
 */
namespace Gallerel.WebAPICore.ApiControllers.Dtos
{
    public class C4ConnectorMemberRequestDto
    {
        public int Direction { get; set; } = 1;
        public string? Label { get; set; }
        public string? Protocol { get; set; }
        public int? RelOrder { get; set; }
        public bool IsBidirectional { get; set; } = false;
        public bool IsDashed { get; set; } = false;
        public int? MessageTypeId { get; set; }
    }
}
