/*
 * Holds a time zone identifier string; the constructor and setter store it without any validation.
 */
namespace Gallerel.Libraries.Models.Generic.Base.Time
{
    public class DateTimeZone
    {
        public DateTimeZone()
        {
        }

        public DateTimeZone(string id)
        {
            Id = id;
        }

        public string Id { get; set; }
    }
}
