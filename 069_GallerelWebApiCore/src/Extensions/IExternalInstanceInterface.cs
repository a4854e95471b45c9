/*
 * Declares the one call every external instance offers: fetching its Settings asynchronously.
 */
using Gallerel.Libraries.Model.Api.v1_0;

using System.Threading.Tasks;

namespace Gallerel.WebAPICore.Extensions
{
    /// <summary>
    /// Common interface of the external instances reachable from the WebApi.
    /// </summary>
    internal interface IExternalInstanceInterface
    {
        Task<Settings> GetSettings();
    }
}
