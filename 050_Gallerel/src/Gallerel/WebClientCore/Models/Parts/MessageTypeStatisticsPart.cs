/*
 * Message type statistics. The constructor binds the inherited NgModel to messageType and adds
 * reset and permission settings.
 */
namespace Gallerel.WebClientCore.Models.Parts;

public class MessageTypeStatisticsPart : LogPointStatisticsPart
{
    public MessageTypeStatisticsPart()
    {
        NgModel = "messageType";
    }

    public bool ShowReset { get; set; }

    public PermittedCreateOrModify PermittedCreateOrModify { get; set; }
}
