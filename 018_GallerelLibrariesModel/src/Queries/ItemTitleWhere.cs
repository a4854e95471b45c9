/*
 * Id filter extended with a title text; the string constructor sets only Title and leaves Id null.
 */
namespace Gallerel.Libraries.Model.Queries
{
    public class ItemTitleWhere : ItemIdWhere
    {
        public ItemTitleWhere() : base() { }

        public ItemTitleWhere(Config.Types.ConfigItemTypes type) : base(type) { }

        public ItemTitleWhere(Config.Types.ConfigItemTypes type, int id) : base(type)
        {
            // Gives the same result as the base (type, id) constructor, reached through the
            // type-only one.
            this.Id = id;
        }

        public ItemTitleWhere(Config.Types.ConfigItemTypes type, string filter) : base(type)
        {
            Title = filter;
        }

        public string Title { get; set; }
    }
}
