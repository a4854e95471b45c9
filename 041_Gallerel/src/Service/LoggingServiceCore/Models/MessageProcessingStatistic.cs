/*
 * Plain counters for one message processing pass, including failed items, unsaved items and total
 * size.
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
    }
}
