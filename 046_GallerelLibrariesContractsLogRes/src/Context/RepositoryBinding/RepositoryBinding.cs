/*
 * Newtonsoft serializes this type through RepositoryBindingConverter, so it gets the same JSON
 * layout as BindTransportContract.ToJson.
 */
using Gallerel.Libraries.Contracts.LogRestApi.Context.RepositoryBinding.JsonConverters;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Contracts.LogRestApi.Context.RepositoryBinding;

[JsonConverter(typeof(RepositoryBindingConverter))]
public class RepositoryBinding : BindTransportContract
{
}
