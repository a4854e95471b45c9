/*
 * The service of a transport contract: written like the service of a contract, as Name with an
 * optional Direction and an optional System.
 */
namespace Gallerel.Libraries.Contracts.LogRestApi.Context.RepositoryBinding;

public class BindService : BindService_Contract
{
}
