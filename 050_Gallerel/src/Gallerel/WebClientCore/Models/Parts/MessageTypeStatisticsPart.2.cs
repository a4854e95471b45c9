/*
 * The constructor presets the inherited NgModel to "messageType", which callers may overwrite
 * afterwards; ShowReset defaults to false.
 */
using Gallerel.WebClientCore.Models.Parts.Base;

namespace Gallerel.WebClientCore.Models.Parts
{
    public class MessageTypeStatisticsPart : BasePart
    {
        public MessageTypeStatisticsPart()
        {
            this.NgModel = "messageType";
        }
        public bool ShowReset { get; set; } = false;

        public PermittedCreateOrModify PermittedCreateOrModify { get; set; }
    }
}
