/*
 * Edit modal for finding related items, where BPMs are shown by default.
 */
using Gallerel.WebClientCore.Models.Modals.Contracts;
using Gallerel.WebClientCore.Models;

namespace Gallerel.WebClientCore.Models.Modals
{
    public class FindRelatedModal : EditModal
    {
        public bool ShowBPMs { get; set; } = true;
    }
}
