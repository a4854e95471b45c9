/*
 * Wraps a repository item for a panel view, with an optional id and flags for wrapping and for a
 * dedicated C4 panel, all set through the primary constructor.
 */
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.WebClientCore.Models;

public class RepositoryBaseItemPanelViewModel(IRepositoryItem repoItem, bool isWrapped = false, string id = "", bool hasDedicatedC4Panel = false)
{
   public string Id { get; set; } = id;

   public IRepositoryItem RepositoryItem { get; set; } = repoItem;

   public bool IsWrapped { get; set; } = isWrapped;

   public bool HasDedicatedC4Panel { get; set; } = hasDedicatedC4Panel;
}
