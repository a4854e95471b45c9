using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config
{
  /// <summary>
  /// A Policy Object are used to represents actions that are allowed by the a <see cref="Role"/>.
  /// </summary>
  public class Policy : ConfigActiveDeletedItem
  {


    /// <summary>
    /// The Unique Id for the object
    /// </summary>
    public Int32? PolicyId { get; set; }


    /// <summary>
    /// GetField or Set the Name
    /// </summary>
    public String Name { get; set; }

    /// <summary>
    /// GetField or Set the Description
    /// </summary>
    public String Description { get; set; }


    /// <summary>
    /// GetField one or more <see cref="Claim"/> in the policy.
    /// </summary>
    public List<Claim> Claims { get; set; }


    /// <summary>
    /// Roles that will use the <see cref="Policy"/>.
    /// </summary>
    public List<Role> Roles { get; set; }

    /// <summary>
    /// Gets the ConfigItemTypes of this item.
    /// </summary>
    /// <returns>The CconfigItemTypes of this item.</returns>
    public override ConfigItemTypes GetConfigItemType()
    {
      // Identifies this item as a policy.
      return ConfigItemTypes.Policy;
    }

    /// <summary>
    /// GetField the unique id for the item.
    /// </summary>
    /// <returns></returns>
    public override Int32? GetItemId()
    {
      // Null until the policy has been stored.
      return PolicyId;
    }
  }
}
