/*
 * Turns the missing rights of each C4 repository use into access results for the API.
 * C4RepositoryAccessDto.From asks the access service for the missing rights of the read, design
 * and import uses. Each answer goes through C4RepositoryUseAccessDto.From, which derives the flag,
 * message and error list from that single missing list.
 */
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.WebAPICore.Services;
using System.Collections.Generic;

namespace Gallerel.WebAPICore.ApiControllers.Dtos;

public class C4RepositoryUseAccessDto
{
    public bool Allowed { get; set; } = true;

    public string Message { get; set; } = string.Empty;

    public List<Error> Missing { get; set; } = [];

    /// <summary>
    /// Allowed is true exactly when the list is empty. For example, two missing rights give Allowed
    /// false, and both rights go to the message and error mappers.
    /// </summary>
    public static C4RepositoryUseAccessDto From(IReadOnlyList<C4MissingRight> missing) => new()
    {
        Allowed = missing.Count == 0,
        Message = C4RepositoryAccessRule.Message(missing),
        Missing = C4RepositoryAccess.ToErrors(missing)
    };
}
public class C4RepositoryAccessDto
{
    public C4RepositoryUseAccessDto Read { get; set; } = new();

    public C4RepositoryUseAccessDto Design { get; set; } = new();

    public C4RepositoryUseAccessDto Import { get; set; } = new();

    public static C4RepositoryAccessDto From(IC4RepositoryAccess access) => new()
    {
        Read = C4RepositoryUseAccessDto.From(access.GetMissing(C4RepositoryUse.ReadC4)),
        Design = C4RepositoryUseAccessDto.From(access.GetMissing(C4RepositoryUse.DesignC4)),
        Import = C4RepositoryUseAccessDto.From(access.GetMissing(C4RepositoryUse.ImportC4))
    };
}
