/*
 * Repository types held in ascending integer key order; Order starts null.
 */
namespace Gallerel.Libraries.Model.Config.RepositoryParameters;

public class RepositoryTypesOrder
{
    public SortedList<int, RepositoryTypes> Order { get; set; } = null!;
}
