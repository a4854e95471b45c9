namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Represents an existing System or Service candidate that could be used to resolve an import subject.
/// </summary>
[Serializable]
public class C4ImportRepositoryEntityCandidate
{
   /// <summary>
   /// Gets or sets the Service or System CLR entity ID.
   /// </summary>
   public int EntityId { get; set; }

   /// <summary>
   /// Gets or sets the display name of the Service or System.
   /// </summary>
   public string EntityName { get; set; } = string.Empty;
}
