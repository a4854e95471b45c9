/*
 * Wraps one repository item for a panel, together with an element id and two layout flags. Every
 * value comes from the primary constructor and stays settable afterwards.
 */
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.WebClientCore.Models;

public class RepositoryBaseItemPanelViewModel(IRepositoryItem repoItem,
                                              bool isWrapped = false,
                                              string id = "",
                                              bool hasDedicatedC4Panel = false)
{
    /// <summary>
    /// Id is an empty string, not null, when the caller omits it.
    /// </summary>
    public string Id { get; set; } = id;

    public IRepositoryItem RepositoryItem { get; set; } = repoItem;

    public bool IsWrapped { get; set; } = isWrapped;

    public bool HasDedicatedC4Panel { get; set; } = hasDedicatedC4Panel;
}
