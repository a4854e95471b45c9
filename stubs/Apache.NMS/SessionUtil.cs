// Stand-in for Apache.NMS.Util (not served): resolves a destination name on a session.
namespace Apache.NMS.Util
{
    public static class SessionUtil
    {
        public static IDestination GetDestination(ISession session, string destinationName, DestinationType defaultType) =>
            throw new NMSException($"No session can resolve '{destinationName}': no broker connection exists.");
    }
}
