namespace Gallerel.MonitoringAgent.NonEvents.Models
{
    /// <summary>
    /// An item's data together with one more value that goes back to the caller (such as the name
    /// of the resource an action changed).
    /// </summary>
    public class ExternalData1<TData, TExternal>
    {
        public ExternalData1(TData data, TExternal externalData)
        {
            Data = data;
            ExternalData = externalData;
        }

        public TData Data { get; }

        public TExternal ExternalData { get; }
    }
}
