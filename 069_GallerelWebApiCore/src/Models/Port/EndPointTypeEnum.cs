// The endpoint-type range PortController checks on import: numbers from the ranges documented on
// Gallerel.Libraries.Contracts.LogApi.Data.EndPointType (60-69 endpoints on premises, 60-64 File).
namespace Gallerel.WebApiCore.ApiControllers
{
    public enum EndPointTypeEnum
    {
        File = 60,
        MQ = 69
    }
}
