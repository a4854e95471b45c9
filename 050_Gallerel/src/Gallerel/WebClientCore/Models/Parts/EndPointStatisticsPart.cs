/*
 * Endpoint statistics settings. The constructor points the inherited NgModel at endPoint.
 */
namespace Gallerel.WebClientCore.Models.Parts;

public class EndPointStatisticsPart : LogPointStatisticsPart
{
    public EndPointStatisticsPart()
    {
        NgModel = "endPoint";
    }
}
