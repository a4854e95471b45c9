namespace Gallerel.MonitoringAgent.WebServices.Models
{
    /// <summary>
    /// A line chart data set of any value type, so one GraphLineResponse can carry int and double
    /// data sets side by side.
    /// </summary>
    public interface ILineDataSet
    {
    }
}
