namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// How many items of a repository type use a custom metadata value (CustomValueId null: any value of the definition).
/// </summary>
public class CustomValueUse
{
    public int? CustomValueId { get; set; }

    public CustomMetaDataRepositoryTypes RepositoryType { get; set; }

    public int ItemCount { get; set; }
}
