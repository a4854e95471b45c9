/*
 * Id filter extended with name and description texts for matching items of a type.
 */
namespace Gallerel.Libraries.Model.Queries
{
    public class ItemWhere : ItemIdWhere
    {
        public ItemWhere() : base() { }

        public ItemWhere(Config.Types.ConfigItemTypes type) : base(type) { }

        public ItemWhere(Config.Types.ConfigItemTypes type, int id) : base(type)
        {
            this.Id = id;
        }

        public ItemWhere(Config.Types.ConfigItemTypes type, string filter) : base(type)
        {
            // One filter string is copied into both Name and Description, so a single search text
            // targets both fields.
            Name = filter;
            Description = filter;
        }

        public string Name { get; set; }


        public string Description { get; set; }
    }
}
