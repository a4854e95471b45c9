/*
 * Declares a contract for asynchronously fetching version 1.0 API Settings from an external
 * instance.
 */
using System.Threading.Tasks;

using Gallerel.Libraries.Model.Api.v1_0;

namespace Gallerel.WebAPICore.Extensions
{
    internal interface IExternalInstanceInterface {
        Task<Libraries.Model.Api.v1_0.Settings> GetSettings();
    }
}
