#nullable disable

namespace Gallerel.WebClientCore.Models.Cards.Contracts;

/// <summary>
/// Editable card, displays an Edit button if JSManager is set
/// Only specified JSManager are allowed, i.e. you cannot add your own code here
/// ATTENTION! Always check code in partial view if you add new JSManager
/// </summary>
public abstract class EditCard : BaseCard
{
  private string jsManager;

  public string NgModel { get; set; }

  /// <summary>
  /// Specifies Index for the JS code that manages the object, example: "Applications"
  /// </summary>
  public string JSManager
  {
    get
    {
      // A null PermittedCreateOrModify means no restriction. NotPermitted hides the manager
      // without clearing the stored value, so restoring permission brings it back.
      if (PermittedCreateOrModify != null && PermittedCreateOrModify.NotPermitted)
        return null;

      return jsManager;
    }
    set
    {
      jsManager = value;
    }
  }

  /// <summary>
  /// Gets a value indicating whether this card is read-only (no JS manager specified).
  /// </summary>
  public bool IsReadOnly
  {
    get
    {
      // Reads the getter, so a card whose permission is denied also counts as read-only.
      return string.IsNullOrWhiteSpace(JSManager);
    }
  }

  /// <summary>
  /// Controls if it is allowed to create or modify an object.
  /// </summary>
  public PermittedCreateOrModify PermittedCreateOrModify { get; set; }
}
