/*
 * File, MSMQ and ActiveMQ channel kinds, with File as the default.
 */
namespace Gallerel.Libraries.Model.Log
{
    public enum ChannelType
    {
        File = 0,
        MSMQ = 1,
        ActiveMQ = 2
    }
}
