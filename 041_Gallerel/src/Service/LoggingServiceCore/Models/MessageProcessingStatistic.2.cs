/*
 * Mutable holder of public counters for processed, failed and unsaved items, search field values
 * and a total size.
 */
namespace Gallerel.Service.LoggingServiceCore.Models
{
    public class MessageProcessingStatistic
    {
        public int NumberOfItems;
        public int NumberOfItemsFailed;
        public int TotalNumberOfSearchFieldValues;
        public long TotalSize;
        public int NumberOfItemsNotSaved;

        public MessageProcessingStatistic()
        {
        }
    }
}
