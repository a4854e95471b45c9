/*
 * Edit card for repository items that adds view settings on top of EditCard. The include-deleted
 * checkbox and delete button start visible, the other flags start false, and RightSideButton and
 * EmptyText start null.
 */
using Gallerel.WebClientCore.Models.Cards.Contracts;

namespace Gallerel.WebClientCore.Models.Cards
{
public class RepositoryEditCard : EditCard
{
    // Used to determine if the card should be disabled after a configuration import.
        public string DisabledParameter { get; set; } = "";
        public bool ShowIncludeDeletedCheckbox { get; set; } = true;
        public bool ShowDeleteButton { get; set; } = true;
    public bool HasArtifactRenaming { get; set; }
        public bool VisibleInSearch { get; set; }
        public string RightSideButton { get; set; }
        public string EmptyText { get; set; }
    }
}
