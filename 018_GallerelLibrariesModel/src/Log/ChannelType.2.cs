/*
 * Three channel kinds numbered 0 to 2; File, at zero, is the default value.
 */
namespace Gallerel.Libraries.Model.Log;

public enum ChannelType
{
    File = 0,
    MSMQ = 1,
    ActiveMQ = 2,
}
