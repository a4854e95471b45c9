/*
 * Records a maximum body size seen for a message type on a given date.
 */
namespace Gallerel.Libraries.Model.Config;
#nullable disable

[Serializable]
public class MessageTypeMaxBodySize
{
    public int MessageTypeId { get; set; }

    public long MaxBodySize { get; set; }

    public DateTime SeenDate { get; set; }
}
