/*
 * A filter chip whose id, unless set, is drawn lazily from the shared SingletonId counter with the
 * prefix IncludeInactive.
 */
namespace Gallerel.WebClientCore.Models.Parts.Filters
{
    // Chip like IncludeDeleted, but "on" means old user entries included.
    public class ShowOldUserNotifications : Base.BaseFilterPart
    {
        private string InternalId;

        public string Id
        {
            get
            {
                // The numbering is shared with IncludeDeleted ids, so drawing IncludeDeleted1
                // first makes the next id here IncludeInactive2.
                if (string.IsNullOrWhiteSpace(InternalId)) InternalId = $"IncludeInactive{SingletonId.Instance.GetNext()}";

                return InternalId;
            }

            set
            {
                InternalId = value;
            }
        }

        public string DisplayName { get; set; }
    }
}
