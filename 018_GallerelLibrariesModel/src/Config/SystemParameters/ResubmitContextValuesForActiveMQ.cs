/*
 * ActiveMQ resubmit context settings: optional message type ids, key regex, key group.
 */
namespace Gallerel.Libraries.Model.Config.SystemParameters;

public class ResubmitContextValuesForActiveMQ
{
    public List<int>? MessageTypeIds { get; set; }
    public string? KeyRegEx { get; set; }
    public int KeyGroup { get; set; }
}
